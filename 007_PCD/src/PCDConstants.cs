/*
 * Holds the PCD header keywords, the binary data encoding value and the point field names as
 * string constants.
 */
namespace PCD;

/// <summary>
/// The keywords and field names of the PCD header.
/// </summary>
internal static class PCDConstants
{
  public const string VERSION = "VERSION";
  public const string FIELDS = "FIELDS";
  public const string SIZE = "SIZE";
  public const string COUNT = "COUNT";
  public const string POINTS = "POINTS";
  public const string DATA = "DATA";

  /// <summary>
  /// The PCD format writes this after the DATA keyword when points are stored as packed binary.
  /// </summary>
  public const string ENCODING_BINARY = "binary";

  public const string X = "x";
  public const string Y = "y";
  public const string Z = "z";
  public const string RGB = "rgb";
  public const string LABEL = "label";
  public const string LABELS = "labels";
}
