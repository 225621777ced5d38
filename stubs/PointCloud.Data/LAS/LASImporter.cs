// Working replacement: reads uncompressed LAS 1.0-1.4 files, point data record formats 0 to 10.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Evergine.Mathematics;
using PointCloud.Data;
using PointCloud.Data.DataTypes;
using PointCloud.Data.PointBase;

namespace LAS
{
    /// <summary>
    /// Reads positions (scaled and offset as the header says), RGB where the record format has it
    /// and the classification as the label. LAZ (compressed LAS) is refused: its codec is not at hand.
    /// </summary>
    public class LASImporter : ILASImporter
    {
        private string filePath = string.Empty;

        public void Initialize(string filePath)
        {
            this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        public Task<PointCloudFileInfo> ReadInfoAsync()
        {
            var header = LASHeader.Read(this.filePath);
            return Task.FromResult(new PointCloudFileInfo(
                Path.GetFileName(this.filePath),
                new FileInfo(this.filePath).Length,
                header.PointCount,
                new BoundingBox(header.Min, header.Max),
                PointCloudFileInfo.ZUpFix,
                new ScanHeader([Path.GetFileNameWithoutExtension(this.filePath)], [Vector3.Zero])));
        }

        public async IAsyncEnumerable<Chunk> ReadChunks(ParsingConfiguration config)
        {
            var header = LASHeader.Read(this.filePath);
            int size = header.RecordLength;
            int format = header.Format;
            int rgbAt = format switch { 2 => 20, 3 or 5 => 28, 7 or 8 or 10 => 30, _ => -1 };
            int classAt = format < 6 ? 15 : 16;
            byte classMask = format < 6 ? (byte)0x1F : (byte)0xFF;

            using var stream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            stream.Position = header.PointOffset;
            for (long left = header.PointCount; left > 0;)
            {
                int count = (int)Math.Min(left, config.MaxChunkPointCount);
                var bytes = new byte[count * size];
                stream.ReadFully(bytes, bytes.Length);
                var points = new CloudPoint[count];
                for (int i = 0, at = 0; i < count; i++, at += size)
                {
                    points[i].Position = new Vector3(
                        (float)(BitConverter.ToInt32(bytes, at) * header.Scale[0] + header.Offset[0]),
                        (float)(BitConverter.ToInt32(bytes, at + 4) * header.Scale[1] + header.Offset[1]),
                        (float)(BitConverter.ToInt32(bytes, at + 8) * header.Scale[2] + header.Offset[2]));
                    if (rgbAt >= 0)
                    {
                        // LAS colours are 16 bits a channel; the high byte of each is kept.
                        points[i].RGBLabel = (uint)(bytes[at + rgbAt + 1] << 16 | bytes[at + rgbAt + 3] << 8 | bytes[at + rgbAt + 5]);
                    }

                    points[i].Label = (uint)(bytes[at + classAt] & classMask);
                }

                left -= count;
                yield return await Task.FromResult(new Chunk(new PointBuffer(points)));
            }
        }
    }

    /// <summary>
    /// The public header block fields the reader needs (offsets as in the LAS 1.4 specification).
    /// </summary>
    internal sealed class LASHeader
    {
        public int Format;
        public int RecordLength;
        public long PointOffset;
        public long PointCount;
        public double[] Scale = new double[3];
        public double[] Offset = new double[3];
        public Vector3 Min;
        public Vector3 Max;

        public static LASHeader Read(string filePath)
        {
            if (string.Equals(Path.GetExtension(filePath), ".laz", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotImplementedException($"LAZ (compressed LAS) files are not supported: '{Path.GetFileName(filePath)}'. Decompress it to LAS first.");
            }

            using var reader = new BinaryReader(File.OpenRead(filePath));
            if (new string(reader.ReadChars(4)) != "LASF")
            {
                throw new InvalidDataException($"'{Path.GetFileName(filePath)}' is not a LAS file.");
            }

            var header = new LASHeader();
            reader.BaseStream.Position = 25;
            byte minor = reader.ReadByte();
            reader.BaseStream.Position = 94;
            ushort headerSize = reader.ReadUInt16();
            header.PointOffset = reader.ReadUInt32();
            reader.ReadUInt32(); // number of variable length records
            byte format = reader.ReadByte();
            if ((format & 0xC0) != 0)
            {
                // LAZ files keep the LAS header and mark the record format with the top bits.
                throw new NotImplementedException($"LAZ (compressed LAS) files are not supported: '{Path.GetFileName(filePath)}'. Decompress it to LAS first.");
            }

            header.Format = format;
            header.RecordLength = reader.ReadUInt16();
            header.PointCount = reader.ReadUInt32();
            reader.BaseStream.Position = 131;
            for (int i = 0; i < 3; i++)
            {
                header.Scale[i] = reader.ReadDouble();
            }

            for (int i = 0; i < 3; i++)
            {
                header.Offset[i] = reader.ReadDouble();
            }

            double maxX = reader.ReadDouble(), minX = reader.ReadDouble();
            double maxY = reader.ReadDouble(), minY = reader.ReadDouble();
            double maxZ = reader.ReadDouble(), minZ = reader.ReadDouble();
            header.Min = new Vector3((float)minX, (float)minY, (float)minZ);
            header.Max = new Vector3((float)maxX, (float)maxY, (float)maxZ);

            if (minor >= 4 && headerSize >= 255)
            {
                // LAS 1.4 keeps the full 64-bit point count here; the 32-bit one may be 0.
                reader.BaseStream.Position = 247;
                header.PointCount = (long)reader.ReadUInt64();
            }

            return header;
        }
    }
}
