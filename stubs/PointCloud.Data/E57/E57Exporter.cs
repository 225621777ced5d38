// Working replacement: writes E57 files with cartesian points, colours, scan names and poses, and labels when asked.
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Evergine.Mathematics;
using PointCloud.Data;

namespace E57
{
    /// <summary>
    /// Writes one data3D entry per scan. The points carry no scan of their own, so they all go to
    /// the first scan, stored relative to its position (its pose translation); the other scans
    /// keep their name and pose with no points. Fields: cartesianX/Y/Z (single floats), colorRed/
    /// Green/Blue (0-255) and, with labels, an extension field "label" (0-65535), packed by the
    /// bitpack codec in data packets of at most <see cref="PacketRecords"/> records.
    /// </summary>
    public class E57Exporter : IE57Exporter
    {
        internal const string Namespace = "http://www.astm.org/COMMIT/E57/2010-e57-v1.0";
        internal const string LabelsNamespace = "urn:pointcloud-data:e57:labels";
        private const int PacketRecords = 2048;
        private const int HeaderLength = 48;
        private const int SectionHeaderLength = 32;

        private E57PageWriter writer;
        private string[] scanNames = [];
        private Vector3[] scanPoints = [];
        private bool hasLabels;
        private long pointsSection;
        private long written;
        private int pending;
        private MemoryStream[] streams = [];
        private BinaryWriter[] fields = [];

        public void Initialize(string filePath, long pointCount, bool hasLabels, string[] scanNames = null, Vector3[] scanPoints = null)
        {
            this.scanNames = scanNames is { Length: > 0 } ? scanNames : [Path.GetFileNameWithoutExtension(filePath)];
            this.scanPoints = scanPoints is { Length: > 0 } ? scanPoints : [Vector3.Zero];
            this.hasLabels = hasLabels;
            this.written = 0;
            this.pending = 0;
            this.streams = new MemoryStream[hasLabels ? 7 : 6];
            this.fields = new BinaryWriter[this.streams.Length];
            for (int i = 0; i < this.streams.Length; i++)
            {
                this.streams[i] = new MemoryStream();
                this.fields[i] = new BinaryWriter(this.streams[i]);
            }

            this.writer = new E57PageWriter(filePath);
            this.writer.Write(new byte[HeaderLength], 0, HeaderLength);
            this.pointsSection = this.writer.Position;
            this.writer.Write(new byte[SectionHeaderLength], 0, SectionHeaderLength);
        }

        public unsafe void WritePoints(CloudPoint* firstPoint, long count)
        {
            if (this.writer == null)
            {
                throw new InvalidOperationException("You must call Initialize() first");
            }

            Vector3 origin = this.scanPoints[0];
            for (long i = 0; i < count; i++)
            {
                CloudPoint point = firstPoint[i];
                this.fields[0].Write(point.Position.X - origin.X);
                this.fields[1].Write(point.Position.Y - origin.Y);
                this.fields[2].Write(point.Position.Z - origin.Z);
                this.fields[3].Write((byte)(point.RGBLabel >> 16));
                this.fields[4].Write((byte)(point.RGBLabel >> 8));
                this.fields[5].Write((byte)point.RGBLabel);
                if (this.hasLabels)
                {
                    this.fields[6].Write((ushort)point.Label);
                }

                if (++this.pending == PacketRecords)
                {
                    this.WritePacket();
                }
            }
        }

        public bool Close()
        {
            if (this.writer == null)
            {
                return true;
            }

            this.WritePacket();
            this.PatchSection(this.pointsSection, this.writer.Position);

            // The scans without points get an empty section each.
            var sections = new long[this.scanNames.Length];
            sections[0] = this.pointsSection;
            for (int i = 1; i < sections.Length; i++)
            {
                sections[i] = this.writer.Position;
                this.writer.Write(new byte[SectionHeaderLength], 0, SectionHeaderLength);
                this.PatchSection(sections[i], this.writer.Position);
            }

            byte[] xml = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + this.CreateXml(sections).ToString(SaveOptions.DisableFormatting));
            long xmlAt = this.writer.Position;
            this.writer.Write(xml, 0, xml.Length);
            long pages = (this.writer.Position + E57Pages.DataSize - 1) / E57Pages.DataSize;

            var header = new byte[HeaderLength];
            using (var w = new BinaryWriter(new MemoryStream(header)))
            {
                w.Write(Encoding.ASCII.GetBytes("ASTM-E57"));
                w.Write(1u);
                w.Write(0u);
                w.Write(pages * E57Pages.PageSize);
                w.Write(E57Pages.ToPhysical(xmlAt));
                w.Write((long)xml.Length);
                w.Write((long)E57Pages.PageSize);
            }

            this.writer.Patch(0, header);
            this.writer.Dispose();
            this.writer = null;
            return true;
        }

        public void Dispose()
        {
            this.Close();
        }

        /// <summary>
        /// Writes the pending records as one data packet: header, the length of each field's
        /// buffer, the buffers, padding to 4 bytes.
        /// </summary>
        private void WritePacket()
        {
            if (this.pending == 0)
            {
                return;
            }

            int length = 6 + (2 * this.streams.Length);
            foreach (var stream in this.streams)
            {
                length += (int)stream.Length;
            }

            length = (length + 3) & ~3;
            var packet = new MemoryStream(length);
            using (var w = new BinaryWriter(packet))
            {
                w.Write((byte)1); // data packet
                w.Write((byte)0);
                w.Write((ushort)(length - 1));
                w.Write((ushort)this.streams.Length);
                foreach (var stream in this.streams)
                {
                    w.Write((ushort)stream.Length);
                }

                foreach (var stream in this.streams)
                {
                    stream.WriteTo(packet);
                    stream.SetLength(0);
                }

                w.Write(new byte[length - (int)packet.Length]);
                this.writer.Write(packet.GetBuffer(), 0, length);
            }

            this.written += this.pending;
            this.pending = 0;
        }

        private void PatchSection(long section, long end)
        {
            var header = new byte[SectionHeaderLength];
            header[0] = 1; // compressed vector section
            BitConverter.GetBytes(end - section).CopyTo(header, 8);
            BitConverter.GetBytes(E57Pages.ToPhysical(section + SectionHeaderLength)).CopyTo(header, 16);
            this.writer.Patch(section, header);
        }

        private XElement CreateXml(long[] sections)
        {
            XNamespace ns = Namespace;
            XNamespace lbl = LabelsNamespace;
            XElement Node(XName name, string type, params object[] content) => new XElement(name, new XAttribute("type", type), content);
            XElement Text(string name, string value) => Node(ns + name, "String", new XCData(value));
            XElement Number(string name, double value) => Node(ns + name, "Float", value.ToString("R", CultureInfo.InvariantCulture));
            XElement Field(XName name, int max) => Node(name, "Integer", new XAttribute("minimum", 0), new XAttribute("maximum", max));
            XElement Coordinate(string name) => Node(ns + name, "Float", new XAttribute("precision", "single"));

            var scans = Node(ns + "data3D", "Vector", new XAttribute("allowHeterogeneousChildren", 1));
            for (int i = 0; i < sections.Length; i++)
            {
                var position = i < this.scanPoints.Length ? this.scanPoints[i] : Vector3.Zero;
                var prototype = Node(ns + "prototype", "Structure", Coordinate("cartesianX"), Coordinate("cartesianY"), Coordinate("cartesianZ"),
                    Field(ns + "colorRed", 255), Field(ns + "colorGreen", 255), Field(ns + "colorBlue", 255));
                if (this.hasLabels)
                {
                    prototype.Add(Field(lbl + "label", ushort.MaxValue));
                }

                scans.Add(Node(ns + "vectorChild", "Structure",
                    Text("guid", "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}"),
                    Text("name", this.scanNames[i]),
                    Node(ns + "pose", "Structure",
                        Node(ns + "rotation", "Structure", Number("w", 1), Number("x", 0), Number("y", 0), Number("z", 0)),
                        Node(ns + "translation", "Structure", Number("x", position.X), Number("y", position.Y), Number("z", position.Z))),
                    Node(ns + "points", "CompressedVector",
                        new XAttribute("fileOffset", E57Pages.ToPhysical(sections[i])),
                        new XAttribute("recordCount", i == 0 ? this.written : 0),
                        prototype,
                        Node(ns + "codecs", "Vector", new XAttribute("allowHeterogeneousChildren", 1)))));
            }

            return Node(ns + "e57Root", "Structure",
                new XAttribute(XNamespace.Xmlns + "lbl", lbl),
                Text("formatName", "ASTM E57 3D Imaging Data File"),
                Text("guid", "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}"),
                Node(ns + "versionMajor", "Integer", 1),
                Node(ns + "versionMinor", "Integer", 0),
                Text("coordinateMetadata", string.Empty),
                scans,
                Node(ns + "images2D", "Vector", new XAttribute("allowHeterogeneousChildren", 1)));
        }
    }
}
