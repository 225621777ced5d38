/*
 * Exercises the point-cloud importers and exporters. PCD, EPC and E57 clouds must round-trip; PCD
 * reading must keep the requested chunk size; LAS files built byte by byte must be read in two
 * record formats; ASCII PCD and LAZ input must be refused with a readable message. Every importer
 * follows the same sequence: Initialize with a path, ReadInfoAsync, then ReadChunks, taking each
 * chunk's points with Consume(chunk.Count). All files go into a temporary directory that Dispose
 * removes.
 */
using E57;
using EPC;
using Evergine.Mathematics;
using LAS;
using PCD;
using PointCloud.Data;
using PointCloud.Data.Formats;
using Xunit;

namespace PointCloud.Tests;

public sealed class PointCloudFormatTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own directory and the file
    /// names inside can repeat.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("pointcloud-tests").FullName;

    public void Dispose() => Directory.Delete(this.dir, true);

    /// <summary>
    /// The PCD, EPC and E57 writers and readers: a cloud written by each exporter comes back whole
    /// through its importer, as IOService exports and opens it (E57 spans several data packets
    /// and a scan pose).
    /// </summary>
    [Theory]
    [InlineData("pcd")]
    [InlineData("epc")]
    [InlineData("e57")]
    public async Task ExportedCloudReadsBack(string format)
    {
        // A fixed seed makes the cloud the same on every run. X and Y fall in [-50, 50) and Z in
        // [0, 30), in steps of 0.01; colours are 24-bit and labels run from 0 to 6.
        var random = new Random(8);
        var cloud = new CloudPoint[3000];
        for (int i = 0; i < cloud.Length; i++)
        {
            cloud[i].Position = new Vector3(random.Next(-5000, 5000) / 100f, random.Next(-5000, 5000) / 100f, random.Next(0, 3000) / 100f);
            cloud[i].RGBLabel = (uint)random.Next(0, 0x1000000);
            cloud[i].Label = (uint)(i % 7);
        }

        // Casting the first arm to the interface pair gives the switch its type, so the other arms
        // convert to it.
        string path = Path.Combine(this.dir, "cloud." + format);
        (IExporter exporter, IImporter importer) = format switch
        {
            "pcd" => ((IExporter, IImporter))(new PCDExporter(), new PCDImporter()),
            "epc" => (new EPCExporter(), new EPCImporter()),
            _ => (new E57Exporter(), new E57Importer()),
        };
        unsafe
        {
            // Pinning gives WritePoints a pointer to cloud.Length contiguous points. Initialize
            // must come before writing and Close after it.
            fixed (CloudPoint* first = &cloud[0])
            {
                exporter.Initialize(path, cloud.Length, true, ["station 1"], [new Vector3(10, 20, 1.5f)]);
                exporter.WritePoints(first, cloud.Length);
                exporter.Close();
            }
        }

        importer.Initialize(path);
        var info = await importer.ReadInfoAsync();
        var read = new List<CloudPoint>();
        // The chunk size is far above the 3000 points.
        await foreach (var chunk in importer.ReadChunks(new ParsingConfiguration(10000000)))
        {
            // Only the first Count entries of the buffer belong to this chunk.
            read.AddRange(chunk.ValueBufferSet.Consume(chunk.Count));
        }

        Assert.Equal(cloud.Length, info.PointCount);
        Assert.Equal(cloud.Length, read.Count);
        // Positions are compared only through their bounds, to three decimals. Colours and labels
        // must match point by point, in the original order.
        AssertNear(Bounds(cloud), Bounds(read));
        Assert.Equal(cloud.Select(p => p.RGBLabel), read.Select(p => p.RGBLabel));
        Assert.Equal(cloud.Select(p => p.Label), read.Select(p => p.Label));
        // Scan names and poses are checked only for EPC and E57, since the PCD path does not read
        // them back here.
        if (format != "pcd")
        {
            Assert.Equal(["station 1"], info.Header.ScanNames);
            Assert.Equal(new Vector3(10, 20, 1.5f), info.Header.ScanPoints[0]);
        }
        else
        {
            // The label names travel beside the PCD file.
            Metadata.WriteLabels(["ground", "tree"], path, "source.las");
            Assert.Equal(["ground", "tree"], Metadata.ReadLabels(path));
        }
    }

    /// <summary>
    /// After the info is read, the PCD points come in chunks of the size ReadChunks is given.
    /// </summary>
    [Fact]
    public async Task PcdChunksKeepTheirSizeAfterTheInfo()
    {
        var cloud = Enumerable.Range(0, 5).Select(i => new CloudPoint { Position = new Vector3(i, 0, 1) }).ToArray();
        string path = Path.Combine(this.dir, "cloud.pcd");
        var exporter = new PCDExporter();
        unsafe
        {
            fixed (CloudPoint* first = &cloud[0])
            {
                // No scan names or poses are given, so the cloud is written without them.
                exporter.Initialize(path, cloud.Length, false, [], []);
                exporter.WritePoints(first, cloud.Length);
                exporter.Close();
            }
        }

        var importer = new PCDImporter();
        importer.Initialize(path);
        await importer.ReadInfoAsync();
        var chunks = new List<CloudPoint[]>();
        await foreach (var chunk in importer.ReadChunks(new ParsingConfiguration(2)))
        {
            chunks.Add(chunk.ValueBufferSet.Consume(chunk.Count).ToArray());
        }

        // With a chunk size of 2, the five points split as 2, 2, 1, even though ReadInfoAsync has
        // already read from the file.
        Assert.Equal([2, 2, 1], chunks.Select(c => c.Length));
        Assert.Equal(cloud.Select(p => p.Position), chunks.SelectMany(c => c).Select(p => p.Position));
    }

    /// <summary>
    /// The LAS reader: a file made byte by byte, in a legacy record format (RGB after the
    /// 20 base bytes, classification in 5 bits) and a LAS 1.4 one (64-bit count, RGB after 30).
    /// </summary>
    [Theory]
    [InlineData(2, 2)]
    [InlineData(4, 7)]
    public async Task LasFileIsRead(byte minor, byte format)
    {
        string path = Path.Combine(this.dir, "cloud.las");
        File.WriteAllBytes(path, Las(minor, format));

        var importer = new LASImporter();
        importer.Initialize(path);
        var info = await importer.ReadInfoAsync();
        var points = new List<CloudPoint>();
        await foreach (var chunk in importer.ReadChunks(new ParsingConfiguration(2)))
        {
            points.AddRange(chunk.ValueBufferSet.Consume(chunk.Count));
        }

        // Each raw integer is multiplied by the scale (0.25, 0.5, 1) and the offset (100, 200, 0)
        // is added. Raw (2, 2, 3) becomes (100.5, 201, 3), and raw (1, 1, 1) becomes (100.25,
        // 200.5, 1).
        Assert.Equal(3, info.PointCount);
        Assert.Equal(new Vector3(100, 200, 0), info.BoundingBox.Min);
        Assert.Equal(new Vector3(100.5f, 201, 3), info.BoundingBox.Max);
        Assert.Equal([new Vector3(100, 200, 0), new Vector3(100.5f, 201, 3), new Vector3(100.25f, 200.5f, 1)], points.Select(p => p.Position));
        // Only the high byte of each 16-bit channel is kept. (0, 0xFF00, 0x80FF) becomes 0x00FF80,
        // and (0x1000, 0x2000, 0x3000) becomes 0x102030.
        Assert.Equal([0xFF0000u, 0x00FF80u, 0x102030u], points.Select(p => p.RGBLabel));
        // In the legacy format, the byte 0x85 keeps only its low 5 bits as the class, giving 5.
        Assert.Equal([2u, 5u, 6u], points.Select(p => p.Label));
    }

    /// <summary>
    /// Unsupported input is refused with a message the program can show: an ASCII PCD file and a
    /// LAZ file.
    /// </summary>
    [Fact]
    public async Task UnsupportedFilesAreRefused()
    {
        string pcd = Path.Combine(this.dir, "ascii.pcd");
        File.WriteAllText(pcd, "VERSION .7\nFIELDS x y z\nSIZE 4 4 4\nTYPE F F F\nCOUNT 1 1 1\nWIDTH 1\nHEIGHT 1\nPOINTS 1\nDATA ascii\n1 2 3\n");
        var pcdImporter = new PCDImporter();
        pcdImporter.Initialize(pcd);
        var pcdError = await Assert.ThrowsAsync<NotSupportedException>(() => pcdImporter.ReadInfoAsync());
        Assert.Contains("ascii", pcdError.Message);

        string laz = Path.Combine(this.dir, "cloud.laz");
        byte[] bytes = Las(2, 2);
        // Byte 104 is the point data format that Las writes. Setting its top bit marks the records
        // as compressed, as LAZ files do, which the reader must refuse.
        bytes[104] |= 0x80;
        File.WriteAllBytes(laz, bytes);
        var lasImporter = new LASImporter();
        lasImporter.Initialize(laz);
        var lazError = await Assert.ThrowsAsync<NotImplementedException>(() => lasImporter.ReadInfoAsync());
        Assert.Contains("LAZ", lazError.Message);
    }

    private static (Vector3 Min, Vector3 Max) Bounds(IEnumerable<CloudPoint> points)
        => (new Vector3(points.Min(p => p.Position.X), points.Min(p => p.Position.Y), points.Min(p => p.Position.Z)),
            new Vector3(points.Max(p => p.Position.X), points.Max(p => p.Position.Y), points.Max(p => p.Position.Z)));

    /// <summary>
    /// Compares each component of both corners to three decimal places.
    /// </summary>
    private static void AssertNear((Vector3 Min, Vector3 Max) expected, (Vector3 Min, Vector3 Max) actual)
    {
        foreach (var (e, a) in new[] { (expected.Min, actual.Min), (expected.Max, actual.Max) })
        {
            Assert.Equal(e.X, a.X, 3);
            Assert.Equal(e.Y, a.Y, 3);
            Assert.Equal(e.Z, a.Z, 3);
        }
    }

    /// <summary>
    /// A LAS file with three points, scale 0.25/0.5/1 and offset (100, 200, 0), no VLRs.
    /// </summary>
    private static byte[] Las(byte minor, byte format)
    {
        // A LAS 1.4 header is 375 bytes and an older one 227. Format 7 places the class byte at 16
        // and RGB after 30 bytes; format 2 places them at 15 and after 20. Each record ends with
        // six RGB bytes.
        int headerSize = minor >= 4 ? 375 : 227;
        int rgbAt = format == 2 ? 20 : 30;
        int classAt = format == 2 ? 15 : 16;
        ushort recordLength = (ushort)(rgbAt + 6);
        (int X, int Y, int Z, ushort R, ushort G, ushort B, byte Class)[] points =
        [
            (0, 0, 0, 0xFFFF, 0, 0, 2),
            (2, 2, 3, 0, 0xFF00, 0x80FF, (byte)(format < 6 ? 0x85 : 5)), // the top bits of a legacy classification byte are flags
            (1, 1, 1, 0x1000, 0x2000, 0x3000, 6),
        ];

        var stream = new MemoryStream();
        using var w = new BinaryWriter(stream);
        w.Write("LASF"u8);
        w.Write(new byte[20]);
        w.Write((byte)1);
        w.Write(minor);
        // The 68 bytes are the system and software identifiers and the creation day and year, left
        // zero.
        w.Write(new byte[68]);
        w.Write((ushort)headerSize);
        // Point data starts right after the header, because there are no variable-length records.
        w.Write((uint)headerSize);
        w.Write(0u);
        w.Write(format);
        w.Write(recordLength);
        // LAS 1.4 leaves the legacy 32-bit count at zero and writes a 64-bit count further on.
        w.Write(minor >= 4 ? 0u : (uint)points.Length);
        w.Write(new byte[20]);
        // The scales and offsets for X, Y and Z come first. Then come max and min for each axis in
        // turn: X from 100 to 100.5, Y from 200 to 201, Z from 0 to 3.
        foreach (double value in new[] { 0.25, 0.5, 1, 100, 200, 0, 100.5, 100, 201, 200, 3, 0 })
        {
            w.Write(value);
        }

        if (minor >= 4)
        {
            // The 1.4 header adds 20 bytes of waveform and extended-record fields, the 64-bit
            // count, and 120 bytes of per-return counts: 227 + 20 + 8 + 120 = 375.
            w.Write(new byte[20]);
            w.Write((ulong)points.Length);
            w.Write(new byte[120]);
        }

        foreach (var p in points)
        {
            // Fields that are not set, such as intensity and return bits, stay zero in the new
            // array.
            var record = new byte[recordLength];
            BitConverter.GetBytes(p.X).CopyTo(record, 0);
            BitConverter.GetBytes(p.Y).CopyTo(record, 4);
            BitConverter.GetBytes(p.Z).CopyTo(record, 8);
            record[classAt] = p.Class;
            BitConverter.GetBytes(p.R).CopyTo(record, rgbAt);
            BitConverter.GetBytes(p.G).CopyTo(record, rgbAt + 2);
            BitConverter.GetBytes(p.B).CopyTo(record, rgbAt + 4);
            w.Write(record);
        }

        // The writer is flushed before the buffer is copied out.
        w.Flush();
        return stream.ToArray();
    }
}
