using System.IO;
using System.Text.Json;

namespace PCD;

/// <summary>
/// The label names of a PCD file, kept beside it in "&lt;file&gt;.meta" (JSON), since the PCD
/// format stores only each point's label number.
/// </summary>
public static class Metadata
{
  private const string EXT = ".meta";

  /// <summary>
  /// Writes the label names of the point cloud exported to <paramref name="filePath"/>, noting the
  /// file it was read from.
  /// </summary>
  public static void WriteLabels(string[] labels, string filePath, string sourceFileName)
  {
    var content = new LabelsMetadata { Source = sourceFileName, Labels = labels };
    File.WriteAllText(filePath + EXT, JsonSerializer.Serialize(content));
  }

  /// <summary>
  /// Reads the label names kept beside <paramref name="filePath"/>, or null when there are none.
  /// </summary>
  public static string[]? ReadLabels(string filePath)
  {
    if (!File.Exists(filePath + EXT))
    {
      return null;
    }

    return JsonSerializer.Deserialize<LabelsMetadata>(File.ReadAllText(filePath + EXT))?.Labels;
  }

  private class LabelsMetadata
  {
    public string? Source { get; set; }

    public string[]? Labels { get; set; }
  }
}
