/*
 * Reads binary PCD point-cloud files in chunks into caller-supplied CloudPoint spans. ReadHeader
 * must be called first. It parses the header lines through ProcessHeaderLine, validates the field,
 * size and count entries, and computes the byte size of one point record. It then moves the stream
 * to the data block and rents a pooled byte buffer. ReadDataChunk then either copies each record's
 * raw bytes straight into a CloudPoint, or decodes fields one by one using precomputed offsets;
 * after the last point it returns the pooled buffer and closes the file.
 */
using PointCloud.Data;

using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PCD;

internal class PCDReader
{
  #region Fields

  private string filePath;
  private FileStream? stream;

  private float formatVersion;

  /// <summary>
  /// Parallel arrays from the FIELDS, SIZE and COUNT header lines, indexed by field position;
  /// ReadHeader rejects them unless all three lengths match.
  /// </summary>
  private string[] fields = [];
  private int[] fieldsSize = [];
  private int[] elementsPerField = [];

  /// <summary>
  /// Byte offset of each field inside one point record, filled only when the fast path is ruled
  /// out.
  /// </summary>
  private int[] fieldsOffset = [];
  private uint fieldsCount;
  private string dataType = "Unknown";

  /// <summary>
  /// Cleared by ReadHeader when a record cannot be copied byte-for-byte into a CloudPoint.
  /// </summary>
  private bool canUseFastPath = true;

  private ulong pointCount;
  private ulong processedPoints = 0UL;
  private int pointByteSize = 0;
  /// <summary>
  /// Holds one chunk of raw record bytes; null before ReadHeader and again after the last chunk has
  /// been read.
  /// </summary>
  private byte[]? ioRingBuffer;
  private int pointsPerChunk;
  #endregion

  public PCDReader(string filePath, ref ParsingConfiguration config)
  {
    this.filePath = filePath;

    this.stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
    // Only MaxChunkPointCount is taken from the config; it caps how many points one ReadDataChunk
    // call reads.
    this.pointsPerChunk = config.MaxChunkPointCount;
  }

  #region Public Properties
  /// <summary>
  /// Gets the total number of points in the file.
  /// </summary>
  public ulong PointCount
    => pointCount;

  /// <summary>
  /// Also true before ReadHeader and for a file declaring zero points, since both counters are then
  /// zero.
  /// </summary>
  public bool IsFileFullyRead => this.processedPoints == this.pointCount;
  #endregion

  #region Public methods
  public void ReadHeader()
  {
    if (stream == null)
    {
      throw new InvalidOperationException("Stream is not initialized.");
    }

    // leaveOpen keeps the FileStream usable for the data reads. The reader buffers ahead, so the
    // stream position after this block can lie past the header, which is why the data start is
    // recomputed from the file end below.
    using (StreamReader sr = new(stream, System.Text.Encoding.UTF8, true, 1024, leaveOpen: true))
    {
      string? line;
      do
      {
        line = sr.ReadLine() ?? throw new EndOfStreamException("Unexpected end of file while reading header.");
        // The loop stops only after the DATA line itself has been processed, so dataType is set;
        // running out of lines first throws.
        ProcessHeaderLine(ref line);
      } while (!line.StartsWith(PCDConstants.DATA));
    }

    if (dataType != PCDConstants.ENCODING_BINARY)
    {
      throw new NotSupportedException(
        $"Only binary PCD files are supported. The file '{filePath}' is of type '{dataType}'.");
    }

    if (fieldsCount < 3)
    {
      throw new InvalidOperationException(
        $"The PCD file should contain at least 3 fields");
    }
    else if (!fields.Contains(PCDConstants.X) ||
      !fields.Contains(PCDConstants.Y) ||
      !fields.Contains(PCDConstants.Z))
    {
      throw new InvalidOperationException(
        $"The PCD file should contain the fields {PCDConstants.X}, {PCDConstants.Y} and {PCDConstants.Z}");
    }

    if (this.fieldsSize.Length != this.fieldsCount || this.elementsPerField.Length != this.fieldsCount)
    {
      throw new InvalidDataException(
        $"The {PCDConstants.SIZE} and {PCDConstants.COUNT} entries of the PCD file should match its {PCDConstants.FIELDS}");
    }

    for (int i = 0; i < fieldsSize.Length; i++)
    {
      if (this.fieldsSize[i] <= 0 || this.elementsPerField[i] <= 0)
      {
        throw new InvalidDataException(
          $"The {PCDConstants.SIZE} and {PCDConstants.COUNT} entries of the PCD file should be positive");
      }

      // Sum of size times count over all fields, e.g. x y z rgb with sizes 4 4 4 4 and counts 1 1
      // 1 1 gives 16 bytes; checked throws on overflow.
      this.pointByteSize = checked(this.pointByteSize + this.fieldsSize[i] * this.elementsPerField[i]);
    }

    // The size of the file should equal to 'headerSize + pointCount * pointByteSize'
    stream.Position = stream.Length - this.pointByteSize * (long)pointCount;

    // Indexing fields 0 to 2 is valid here because fewer than three fields was rejected above.
    this.canUseFastPath &= fields[0] == PCDConstants.X && fields[1] == PCDConstants.Y && fields[2] == PCDConstants.Z;
    if (fieldsCount > 3)
    {
      this.canUseFastPath &= fields[3] == PCDConstants.RGB;
    }
    if (fieldsCount == 5)
    {
      this.canUseFastPath &= fields[4] == PCDConstants.LABEL || fields[4] == PCDConstants.LABELS;
    }
    // The fast path copies a whole record into one CloudPoint, so the record must not be larger
    // than that struct.
    this.canUseFastPath &= this.pointByteSize <= Unsafe.SizeOf<CloudPoint>();

    if (!this.canUseFastPath)
    {
      // Offsets accumulate the previous field's byte span, e.g. sizes 4 4 4 4 with counts 1 give
      // offsets 0, 4, 8, 12.
      this.fieldsOffset = new int[this.fieldsSize.Length];
      this.fieldsOffset[0] = 0;
      for (int i = 1; i < this.fieldsSize.Length; i++)
      {
        this.fieldsOffset[i] = this.fieldsOffset[i - 1] + this.fieldsSize[i - 1] * this.elementsPerField[i - 1];
      }
    }

    // The pool may hand out a larger array than requested; only the first pointsPerChunk times
    // pointByteSize bytes are used.
    this.ioRingBuffer = System.Buffers.ArrayPool<byte>.Shared.Rent(checked(pointsPerChunk * this.pointByteSize));
  }

  /// <summary>
  /// Fills the start of the span with the next points and returns how many were written, which is 0
  /// once the file is exhausted.
  /// </summary>
  public int ReadDataChunk(Span<CloudPoint> bufferToWrite)
  {
    ulong pointsBefore = this.processedPoints;
    if (this.canUseFastPath == true)
    {
      ReadDataChunkFast(ref bufferToWrite);
    }
    else
    {
      ReadDataChunkGeneric(ref bufferToWrite);
    }

    // The null check makes the cleanup run once; a later call re-rents a buffer in the chunk
    // readers.
    if (this.processedPoints == this.pointCount && this.ioRingBuffer != null)
    {
      System.Buffers.ArrayPool<byte>.Shared.Return(this.ioRingBuffer);
      this.ioRingBuffer = null;

      this.stream!.Close();
    }

    return (int)(this.processedPoints - pointsBefore);
  }

  private unsafe void ReadDataChunkFast(ref Span<CloudPoint> bufferToWrite)
  {
    // Smallest of the chunk cap, the span length and the points left, e.g. 10 points with a cap of
    // 4 and a span of 8 give chunks of 4, 4 and 2.
    int pointsInThisChunk = (int)Math.Min((ulong)Math.Min(pointsPerChunk, bufferToWrite.Length), this.pointCount - this.processedPoints);
    int bytes_read = pointsInThisChunk * pointByteSize;

    var bufferSpan = this.ioRingBuffer is null
      ? (this.ioRingBuffer = System.Buffers.ArrayPool<byte>.Shared.Rent(bytes_read))
      : this.ioRingBuffer;

    stream!.ReadExactly(bufferSpan! /* ! annotation there is to avoid the null check everytime */, 0, bytes_read);

    var array_offset = 0;
    var pointer_offset = 0;
    fixed (byte* pRaw = &bufferSpan![0])
    fixed (CloudPoint* pPoint = &bufferToWrite[0])
    {
      for (int i = 0; i < pointsInThisChunk; ++i)
      {
        // Each record lands at the start of its CloudPoint slot, so source and destination advance
        // by different strides.
        Buffer.MemoryCopy(
          source: pRaw + array_offset,
          destination: (byte*)pPoint + pointer_offset,
          destinationSizeInBytes: sizeof(CloudPoint),
          sourceBytesToCopy: pointByteSize
          );

        array_offset += pointByteSize;
        pointer_offset += sizeof(CloudPoint);
      }
    }

    this.processedPoints += (ulong)pointsInThisChunk;
  }

  private void ReadDataChunkGeneric(ref Span<CloudPoint> bufferToWrite)
  {
    int pointsInThisChunk = (int)Math.Min((ulong)Math.Min(pointsPerChunk, bufferToWrite.Length), this.pointCount - this.processedPoints);
    int bytes_read = pointsInThisChunk * pointByteSize;

    var bufferSpan = this.ioRingBuffer is null
      ? (this.ioRingBuffer = System.Buffers.ArrayPool<byte>.Shared.Rent(bytes_read))
      : this.ioRingBuffer;

    stream!.ReadExactly(bufferSpan!, 0, bytes_read);

    // Field positions are looked up once per chunk rather than once per point.
    var fields = this.fields.ToList();
    var offset_x = this.fieldsOffset[fields.IndexOf(PCDConstants.X)];
    var readRGB = fields.Contains(PCDConstants.RGB);
    var offset_rgb = readRGB ? this.fieldsOffset![fields.IndexOf(PCDConstants.RGB)] : -1;

    var readLabel = fields.Contains(PCDConstants.LABEL) || fields.Contains(PCDConstants.LABELS);
    var offset_label = readLabel
      ? this.fieldsOffset![fields.IndexOf(fields.Contains(PCDConstants.LABEL) ? PCDConstants.LABEL : PCDConstants.LABELS)]
      : -1;

    int currentPosition = 0;
    for (int pointToRead = 0; pointToRead < pointsInThisChunk;)
    {
      // Y and Z are read from the next two 4-byte slots after the X offset.
      bufferToWrite[pointToRead].Position.X = BitConverter.ToSingle(bufferSpan, currentPosition + offset_x);
      bufferToWrite[pointToRead].Position.Y = BitConverter.ToSingle(bufferSpan, currentPosition + offset_x + 4);
      bufferToWrite[pointToRead].Position.Z = BitConverter.ToSingle(bufferSpan, currentPosition + offset_x + 8);

      // A missing rgb or label field leaves the value 0.
      bufferToWrite[pointToRead].RGBLabel = readRGB ? BitConverter.ToUInt32(bufferSpan, currentPosition + offset_rgb) : 0;
      bufferToWrite[pointToRead].Label = readLabel ? BitConverter.ToUInt32(bufferSpan, currentPosition + offset_label) : 0;

      currentPosition += pointByteSize;
      ++pointToRead;
    }

    this.processedPoints += (ulong)pointsInThisChunk;
  }
  #endregion


  /// <summary>
  /// Parses each line found in the PCD header.
  /// </summary>
  /// <param name="line">A line with information from the PCD header.</param>
  private void ProcessHeaderLine(ref string line)
  {
    // An empty or all-space line yields no entries, so reading element 0 throws; unknown keywords
    // fall through the switch unchanged.
    var lineInformation = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var field = lineInformation[0];

    switch (field)
    {
      case PCDConstants.VERSION:
        if (lineInformation.Length > 1)
        {
          // Keeps only the part after the first dot, e.g. "0.7" stores 7.
          formatVersion = uint.Parse(lineInformation[1].Split('.')[1]);
        }
        break;
      case PCDConstants.FIELDS:
        if (lineInformation.Length > 1)
        {
          // Every token after the keyword is a field name, so the count is the token count minus
          // one.
          this.fieldsCount = (uint)(lineInformation.Length - 1);
          this.fields = new string[this.fieldsCount];
          Array.Copy(lineInformation, 1, this.fields, 0, this.fieldsCount);
        }
        else
        {
          this.fieldsCount = 0;
          this.fields = [];
        }
        break;
      case PCDConstants.SIZE:
        if (lineInformation.Length > 1)
        {
          this.fieldsSize = new int[lineInformation.Length - 1];
          for (int i = 1; i < lineInformation.Length; i++)
          {
            this.fieldsSize[i - 1] = int.Parse(lineInformation[i]);
          }
        }
        else
        {
          this.fieldsSize = [];
        }
        break;
      case PCDConstants.COUNT:
        if (lineInformation.Length > 1)
        {
          this.elementsPerField = new int[lineInformation.Length - 1];
          for (int i = 1; i < lineInformation.Length; i++)
          {
            this.elementsPerField[i - 1] = int.Parse(lineInformation[i]);
          }
        }
        else
        {
          this.elementsPerField = [];
        }
        break;
      case PCDConstants.POINTS:
        if (lineInformation.Length > 1)
        {
          pointCount = ulong.Parse(lineInformation[1]);
        }
        break;
      case PCDConstants.DATA:
        // A DATA line without a value leaves "Unknown", which ReadHeader then rejects as not
        // binary.
        this.dataType = lineInformation.Length > 1 ? lineInformation[1] : "Unknown";
        break;
    }
  }
}
