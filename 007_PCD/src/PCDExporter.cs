using PointCloud.Data;

using System;
using System.Buffers;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace PCD;

/// <inheritdoc cref="IPCDExporter" />
public partial class PCDExporter : IPCDExporter
{
  /// <summary>
  /// The file extension of a PCD file.
  /// </summary>
  private const string EXT = "pcd";

  /// <summary>
  /// The base PCD file name.
  /// </summary>
  private string baseFile = null!;

  /// <summary>
  /// The number of points to be exported.
  /// </summary>
  private long pointCount;

  /// <summary>
  /// A flag indicating whether the point cloud has labels (i.e. categories) or not.
  /// </summary>
  private bool hasLabels;

  /// <summary>
  /// A stream writer that writes the actual header and each chunk of data with the points.
  /// </summary>
  private StreamWriter? streamWriter;

  /// <summary>
  /// A flag for stating that the stream is opened.
  /// </summary>
  private bool isOpen;



  /// <inheritdoc />
  public void Initialize(string filePath, long pointCount, bool hasLabels, string[]? scanNames = null, Evergine.Mathematics.Vector3[]? scanPoints = null)
  {
    var baseDir = Path.GetDirectoryName(filePath) ?? string.Empty;
    var baseName = Path.GetFileNameWithoutExtension(filePath);
    this.baseFile = Path.Combine(baseDir, baseName);

    this.pointCount = pointCount;
    this.hasLabels = hasLabels;

    // Any extension on filePath is replaced: "out/scan.ply" becomes "out/scan.pcd".
    this.streamWriter = new StreamWriter($"{baseFile}.{EXT}") { AutoFlush = true };
    this.WriteHeader();

    // Set only after the header is written, so a failed Initialize leaves WritePoints refusing to
    // run.
    this.isOpen = true;
  }

  /// <inheritdoc />
  unsafe public void WritePoints(CloudPoint* firstPoint, long count)
  {
    if (!this.isOpen)
    {
      throw new InvalidOperationException("You must call Initialize() first");
    }

    long countToWrite = count;
    CloudPoint* buffer = firstPoint;
    // With count zero the loop still runs once and writes nothing.
    do
    {
      // At most 10,000,000 points per chunk keeps the byte count within int: with labels
      // 10,000,000 × 18 = 180,000,000 bytes.
      long maxPointsInChunk = countToWrite > 10000000L
        ? 10000000L : countToWrite;

      this.WriteChunk(buffer, maxPointsInChunk);

      countToWrite -= maxPointsInChunk;
      buffer += maxPointsInChunk;
    } while (countToWrite > 0);
  }

  /// <inheritdoc />
  public bool Close()
  {
    if (!this.isOpen)
    {
      return true;
    }

    this.isOpen = false;

    this.streamWriter!.Close(); // Close stream before disposing
    this.streamWriter.Dispose();

    // isOpen is already false here, so the Close reached through Dispose returns at once instead
    // of recursing.
    this.Dispose();

    return true;
  }

  /// <inheritdoc />
  public void Dispose()
  {
    this.Close();
  }

  /// <summary>
  /// Attempts to write the PCD format header in plain text
  /// (i.e. ascii).
  /// </summary>
  private void WriteHeader()
  {
    StringBuilder headerBuilder = new();

    headerBuilder.Append($"# .PCD v.7 - Point Cloud Data file format\r\n");
    headerBuilder.Append($"VERSION .7\r\n");

    if (this.hasLabels)
    {
      headerBuilder.Append($"FIELDS x y z rgb label\r\n");
      headerBuilder.Append($"SIZE 4 4 4 4 2\r\n");
      headerBuilder.Append($"TYPE F F F F U\r\n");
      headerBuilder.Append($"COUNT 1 1 1 1 1\r\n");
    }
    else
    {
      headerBuilder.Append($"FIELDS x y z rgb\r\n");
      headerBuilder.Append($"SIZE 4 4 4 4\r\n");
      headerBuilder.Append($"TYPE F F F F\r\n");
      headerBuilder.Append($"COUNT 1 1 1 1\r\n");
    }

    // WIDTH and POINTS both come from the count given to Initialize, so the points written later
    // must add up to it; HEIGHT 1 marks an unorganized cloud.
    headerBuilder.Append($"WIDTH {pointCount}\r\n");
    headerBuilder.Append($"HEIGHT 1\r\n");
    headerBuilder.Append($"VIEWPOINT 0 0 0 1 0 0 0\r\n");
    headerBuilder.Append($"POINTS {pointCount}\r\n");
    headerBuilder.Append($"DATA binary\r\n");

    // The writer has AutoFlush on, so this text reaches the file before WriteChunk writes binary
    // data straight to BaseStream; without it the header could land after the points.
    this.streamWriter!.Write(headerBuilder.ToString());
  }

  /// <summary>
  /// Writes the binary body of a chunk: per point the fields the header names, x y z rgb
  /// (4 bytes each) and a 2-byte label, taken as they lie at the start of <see cref="CloudPoint"/>.
  /// </summary>
  private unsafe void WriteChunk(CloudPoint* points, long count)
  {
    int pointSize = this.hasLabels ? 18 : 16;
    int byteCount = checked((int)(count * pointSize));
    byte[] buffer = ArrayPool<byte>.Shared.Rent(byteCount);

    fixed (byte* pRaw = buffer)
    {
      for (long i = 0; i < count; ++i)
      {
        Buffer.MemoryCopy(points + i, pRaw + i * pointSize, pointSize, pointSize);
      }
    }

    this.streamWriter!.BaseStream.Write(buffer, 0, byteCount);
    ArrayPool<byte>.Shared.Return(buffer);
  }
}
