namespace Evergine.Common.Graphics
{
  /// <summary>
  /// An enumeration which describes how to apply the Depth-stencil test renderer state per sample.
  /// </summary>
  public enum DepthStencilStateEnum : byte
  {
    /// <summary>
    /// It disables the depth-stencil test per sample.
    /// </summary>
    None = 0x00,

    /// <summary>
    /// It activates the depth-stencil test per sample with read and write operations.
    /// </summary>
    ReadAndWrite = 0x01,

    /// <summary>
    /// It activates the depth-stencil test per sample only with read operations.
    /// </summary>
    Read = 0x02,

    /// <summary>
    /// It specifies a state with custom values.
    /// </summary>
    Custom = 0x03,
  }
}
