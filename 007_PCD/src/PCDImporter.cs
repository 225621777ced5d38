/*
 * Reads a PCD file's header and its points in chunks for the point cloud pipeline. Initialize sets
 * the path that both readers use. ReadInfoAsync builds a reader, reads the header and reports file
 * name, size and point count. ReadChunks yields pooled chunks until the reader reports the file
 * fully read, then drops the reader.
 */
using Evergine.Mathematics;

using PointCloud.Data;
using PointCloud.Data.Formats;

using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace PCD;

/// <inheritdoc cref="IPCDImporter" />
public class PCDImporter : IPCDImporter
{
  /// <summary>
  /// A fix matrix to align the PCD coordinates with Evergine.
  /// </summary>
  public static readonly Matrix4x4 CoordinateSystemFix = new(
    1, 0, 0, 0,
    0, 0, -1, 0,
    0, 1, 0, 0,
    0, 0, 0, 1);


  /// <summary>
  /// The path to the file that contains the PCD points.
  /// </summary>
  private string filePath = string.Empty;

  private PCDReader? pcdReader = null;

  private ArrayPool<CloudPoint> arena = ArrayPool<CloudPoint>.Create(10240000, 3);


  /// <inheritdoc />
  public void Initialize(string filePath)
  {
    this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
  }

  /// <inheritdoc />
  public async IAsyncEnumerable<Chunk> ReadChunks(ParsingConfiguration config)
  {
    // A reader left by ReadInfoAsync is reused with its header already read, so the config passed
    // here is not applied to it.
    if (this.pcdReader == null)
    {
      this.pcdReader = new PCDReader(this.filePath, ref config);
      this.pcdReader.ReadHeader();
    }

    while (!this.pcdReader.IsFileFullyRead)
    {
      // Rent can return a longer array; slicing to MaxChunkPointCount bounds what the reader
      // fills.
      var buffer = this.arena.Rent(config.MaxChunkPointCount);
      int count = this.pcdReader.ReadDataChunk(buffer.AsSpan(0, config.MaxChunkPointCount));

      Chunk currentChunk = new(new PCDPoints(ref buffer, count));

      yield return await Task.FromResult(currentChunk);
      // The buffer returns to the pool only when the next chunk is requested, so each chunk's
      // points must be used before then.
      this.arena.Return(buffer);
    }

    this.pcdReader = null;
  }

  /// <inheritdoc />
  public Task<PointCloudFileInfo> ReadInfoAsync()
  {
    ParsingConfiguration emptyConfig = new(10000000, false);
    this.pcdReader = new(this.filePath, ref emptyConfig);
    this.pcdReader.ReadHeader();

    var fileInfo = new FileInfo(this.filePath);

    return Task.FromResult(new PointCloudFileInfo(
        fileName: fileInfo.Name,
        sizeInByte: fileInfo.Length,
        pointCount: (long)this.pcdReader.PointCount,
        boundingBox: new BoundingBox(), // Bounding box not available in PCD header
        coordinateSystemFix: CoordinateSystemFix,
        header: new PCDHeader(Path.GetFileNameWithoutExtension(this.filePath), Vector3.Zero)));
  }
}
