// Working replacement: reads the cartesian points, colours, labels, scan names and poses of E57 files.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Evergine.Mathematics;
using PointCloud.Data;
using PointCloud.Data.DataTypes;
using PointCloud.Data.PointBase;

namespace E57
{
    /// <summary>
    /// Reads every scan of the data3D list, moving its points by the scan's pose. Fields are
    /// decoded with the bitpack codec (Float, Integer, ScaledInteger); cartesianX/Y/Z, colorRed/
    /// Green/Blue and a field named "label" are kept, others are skipped.
    /// </summary>
    public class E57Importer : IE57Importer
    {
        private string filePath = string.Empty;

        public void Initialize(string filePath)
        {
            this.filePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
        }

        public Task<PointCloudFileInfo> ReadInfoAsync()
        {
            var scans = this.ReadScans();
            return Task.FromResult(new PointCloudFileInfo(
                Path.GetFileName(this.filePath),
                new FileInfo(this.filePath).Length,
                scans.Sum(s => s.Count),
                new BoundingBox(), // computed from the points as they arrive
                PointCloudFileInfo.ZUpFix,
                new ScanHeader(scans.Select(s => s.Name).ToArray(), scans.Select(s => s.Translation).ToArray())));
        }

        public async IAsyncEnumerable<Chunk> ReadChunks(ParsingConfiguration config)
        {
            var scans = this.ReadScans();
            long left = scans.Sum(s => s.Count);
            using var reader = new E57PageReader(this.filePath);
            CloudPoint[] points = null;
            int filled = 0;
            foreach (var scan in scans.Where(s => s.Count > 0))
            {
                var section = new byte[32];
                reader.Read(scan.Section, section, 0, section.Length);
                long next = E57Pages.ToLogical(BitConverter.ToInt64(section, 16));
                long end = scan.Section + BitConverter.ToInt64(section, 8);
                var values = new double[scan.Fields.Length];
                for (long i = 0; i < scan.Count; i++)
                {
                    for (int f = 0; f < values.Length; f++)
                    {
                        var field = scan.Fields[f];
                        while (field.Bits.Available < field.Width)
                        {
                            next = ReadPacket(reader, next, end, scan.Fields);
                        }

                        values[f] = field.Decode();
                    }

                    points ??= new CloudPoint[(int)Math.Min(left, config.MaxChunkPointCount)];
                    points[filled++] = scan.ToPoint(values);
                    if (filled == points.Length)
                    {
                        left -= filled;
                        yield return await Task.FromResult(new Chunk(new PointBuffer(points)));
                        points = null;
                        filled = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the data packet at <paramref name="at"/> (logical), hands each field its buffer and
        /// returns where the next packet starts. Index and empty packets are skipped.
        /// </summary>
        private static long ReadPacket(E57PageReader reader, long at, long end, E57Field[] fields)
        {
            if (at >= end)
            {
                throw new InvalidDataException("An E57 section ends before all its records.");
            }

            var head = new byte[4];
            reader.Read(at, head, 0, 4);
            int length = BitConverter.ToUInt16(head, 2) + 1;
            if (head[0] == 1)
            {
                var packet = new byte[length];
                reader.Read(at, packet, 0, length);
                int streams = BitConverter.ToUInt16(packet, 4);
                int offset = 6 + (2 * streams);
                for (int s = 0; s < streams; s++)
                {
                    int size = BitConverter.ToUInt16(packet, 6 + (2 * s));
                    if (s < fields.Length)
                    {
                        fields[s].Bits.Append(packet, offset, size);
                    }

                    offset += size;
                }
            }

            return at + length;
        }

        private List<E57Scan> ReadScans()
        {
            using var reader = new E57PageReader(this.filePath);
            var header = new byte[48];
            reader.Read(0, header, 0, header.Length);
            if (Encoding.ASCII.GetString(header, 0, 8) != "ASTM-E57")
            {
                throw new InvalidDataException($"'{Path.GetFileName(this.filePath)}' is not an E57 file.");
            }

            var xml = new byte[BitConverter.ToInt64(header, 32)];
            reader.Read(E57Pages.ToLogical(BitConverter.ToInt64(header, 24)), xml, 0, xml.Length);
            var root = XDocument.Parse(Encoding.UTF8.GetString(xml)).Root;

            var scans = new List<E57Scan>();
            foreach (var data3D in Child(root, "data3D")?.Elements() ?? [])
            {
                var points = Child(data3D, "points");
                var fields = Child(points, "prototype").Elements().Select(e => new E57Field(e)).ToArray();
                if (!fields.Any(f => f.Name == "cartesianX"))
                {
                    throw new NotImplementedException("Only E57 scans with cartesian coordinates are supported.");
                }

                var pose = Child(data3D, "pose");
                var rotation = Child(pose, "rotation");
                var translation = Child(pose, "translation");
                scans.Add(new E57Scan
                {
                    Name = Child(data3D, "name")?.Value ?? $"Scan {scans.Count}",
                    Rotation = new Quaternion((float)Number(rotation, "x", 0), (float)Number(rotation, "y", 0), (float)Number(rotation, "z", 0), (float)Number(rotation, "w", 1)),
                    Translation = new Vector3((float)Number(translation, "x", 0), (float)Number(translation, "y", 0), (float)Number(translation, "z", 0)),
                    Section = E57Pages.ToLogical(long.Parse((string)points.Attribute("fileOffset"), CultureInfo.InvariantCulture)),
                    Count = long.Parse((string)points.Attribute("recordCount"), CultureInfo.InvariantCulture),
                    Fields = fields,
                });
            }

            return scans;
        }

        internal static XElement Child(XElement element, string name) => element?.Elements().FirstOrDefault(e => e.Name.LocalName == name);

        private static double Number(XElement element, string name, double value)
        {
            var child = Child(element, name);
            return child == null ? value : double.Parse(child.Value, CultureInfo.InvariantCulture);
        }
    }

    internal sealed class E57Scan
    {
        public string Name;
        public Quaternion Rotation;
        public Vector3 Translation;
        public long Section;
        public long Count;
        public E57Field[] Fields;

        /// <summary>
        /// Builds the point from a record's values: pose rotation, then translation.
        /// </summary>
        public CloudPoint ToPoint(double[] values)
        {
            double x = 0, y = 0, z = 0;
            uint r = 0, g = 0, b = 0, label = 0;
            for (int f = 0; f < this.Fields.Length; f++)
            {
                switch (this.Fields[f].Name)
                {
                    case "cartesianX": x = values[f]; break;
                    case "cartesianY": y = values[f]; break;
                    case "cartesianZ": z = values[f]; break;
                    case "colorRed": r = this.Fields[f].ToByte(values[f]); break;
                    case "colorGreen": g = this.Fields[f].ToByte(values[f]); break;
                    case "colorBlue": b = this.Fields[f].ToByte(values[f]); break;
                    case "label": label = (uint)values[f]; break;
                }
            }

            // v' = v + 2w(q x v) + 2q x (q x v), with q the vector part of the unit rotation.
            double qx = this.Rotation.X, qy = this.Rotation.Y, qz = this.Rotation.Z, qw = this.Rotation.W;
            double tx = 2 * ((qy * z) - (qz * y)), ty = 2 * ((qz * x) - (qx * z)), tz = 2 * ((qx * y) - (qy * x));
            return new CloudPoint
            {
                Position = new Vector3(
                    (float)(x + (qw * tx) + ((qy * tz) - (qz * ty)) + this.Translation.X),
                    (float)(y + (qw * ty) + ((qz * tx) - (qx * tz)) + this.Translation.Y),
                    (float)(z + (qw * tz) + ((qx * ty) - (qy * tx)) + this.Translation.Z)),
                RGBLabel = (r << 16) | (g << 8) | b,
                Label = label,
            };
        }
    }

    /// <summary>
    /// One prototype field and the bits of its bytestream not yet decoded.
    /// </summary>
    internal sealed class E57Field
    {
        public readonly string Name;
        public readonly int Width;
        public readonly BitQueue Bits = new BitQueue();
        private readonly bool isFloat;
        private readonly long minimum;
        private readonly long maximum;
        private readonly double scale = 1;
        private readonly double offset;

        public E57Field(XElement element)
        {
            this.Name = element.Name.LocalName;
            string type = (string)element.Attribute("type");
            if (type == "Float")
            {
                this.isFloat = true;
                this.Width = (string)element.Attribute("precision") == "single" ? 32 : 64;
                return;
            }

            if (type != "Integer" && type != "ScaledInteger")
            {
                throw new NotImplementedException($"E57 fields of type {type} are not supported.");
            }

            this.minimum = (long?)element.Attribute("minimum") ?? long.MinValue;
            this.maximum = (long?)element.Attribute("maximum") ?? long.MaxValue;
            this.scale = (double?)element.Attribute("scale") ?? 1;
            this.offset = (double?)element.Attribute("offset") ?? 0;
            for (ulong range = unchecked((ulong)(this.maximum - this.minimum)); range != 0; range >>= 1)
            {
                this.Width++;
            }
        }

        public double Decode()
        {
            ulong raw = this.Bits.Read(this.Width);
            if (this.isFloat)
            {
                return this.Width == 32 ? Unsafe.As<ulong, float>(ref raw) : BitConverter.Int64BitsToDouble((long)raw);
            }

            return (unchecked(this.minimum + (long)raw) * this.scale) + this.offset;
        }

        public uint ToByte(double value)
            => this.maximum > this.minimum ? (uint)((value - this.minimum) * 255 / (this.maximum - this.minimum)) : 0;
    }

    /// <summary>
    /// Bits appended a packet buffer at a time and read least significant first.
    /// </summary>
    internal sealed class BitQueue
    {
        private byte[] data = [];
        private int length;
        private long bit;

        public long Available => ((long)this.length * 8) - this.bit;

        public void Append(byte[] source, int offset, int count)
        {
            int used = (int)(this.bit >> 3);
            var next = new byte[this.length - used + count];
            Buffer.BlockCopy(this.data, used, next, 0, this.length - used);
            Buffer.BlockCopy(source, offset, next, this.length - used, count);
            this.data = next;
            this.length = next.Length;
            this.bit -= (long)used * 8;
        }

        public ulong Read(int count)
        {
            ulong value = 0;
            for (int done = 0; done < count;)
            {
                int shift = (int)(this.bit & 7);
                int take = Math.Min(8 - shift, count - done);
                value |= (ulong)((this.data[this.bit >> 3] >> shift) & ((1 << take) - 1)) << done;
                done += take;
                this.bit += take;
            }

            return value;
        }
    }
}
