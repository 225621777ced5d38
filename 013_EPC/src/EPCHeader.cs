/*
 * Serializes the header stored in the .epc file with BinaryWriter and BinaryReader: an int32
 * version, a length-prefixed note string, an int64 point count, an int32 scan count, then per scan
 * a name string and three float coordinates. Read and Write mirror each other field for field, and
 * both set HeaderSize to the stream position after the last field.
 */
using Evergine.Mathematics;
using PointCloud.Data.PointBase;

namespace EPC;

internal class EPCHeader : ICloudHeader
{
    public int Version;
    public string Note;
    public long PointCount;
    public long HeaderSize;
    public long FileSize;

    public EPCHeader(int version, string note, long pointCount, long headerSize, long fileSize, string[] scanNames, Vector3[] scanPoints)
    {
        Version = version;
        Note = note;
        PointCount = pointCount;
        HeaderSize = headerSize;
        FileSize = fileSize;
        ScanNames = scanNames;
        ScanPoints = scanPoints;
    }

    public int ScanCount => ScanNames.Length;

    public string[] ScanNames { get; }

    public Vector3[] ScanPoints { get; }

    internal static EPCHeader Read(string filePath)
    {
        using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        fs.Seek(0, SeekOrigin.Begin);
        return Read(fs);
    }

    internal static EPCHeader Read(Stream fs)
    {
        using var br = new BinaryReader(fs);
        var version = br.ReadInt32();

        var note = br.ReadString();
        var points = br.ReadInt64();
        var scanCount = br.ReadInt32();
        var scanNames = new string[scanCount];
        var scanPoints = new Vector3[scanCount];
        for (var i = 0; i < scanCount; ++i)
        {
            scanNames[i] = br.ReadString();
            scanPoints[i] = new Vector3 { X = br.ReadSingle(), Y = br.ReadSingle(), Z = br.ReadSingle() };
        }

        // FileSize is left 0 here; the importer fills it from the file system.
        return new EPCHeader(version, note, points, fs.Position, 0, scanNames, scanPoints);
    }

    internal void Write(string filePath, bool clean = true)
    {
        using var fs = new FileStream(filePath, FileMode.OpenOrCreate);
        // With clean false the stream is only rewound, so bytes past the newly written header stay
        // in the file.
        if (clean)
        {
            fs.SetLength(0);
        }
        else
        {
            fs.Seek(0, SeekOrigin.Begin);
        }

        Write(fs);
    }

    internal void Write(Stream fs)
    {
        using var bw = new BinaryWriter(fs);
        bw.Write(Version);
        // The note written is looked up by Version in EPCConstants.Notes rather than taken from
        // the Note field, so Version must be at least 1 and within that array.
        bw.Write(EPCConstants.Notes[Version - 1]);
        bw.Write(PointCount);
        bw.Write(ScanCount);
        for (var i = 0; i < ScanCount; ++i)
        {
            bw.Write(ScanNames[i]);

            bw.Write(ScanPoints[i].X);
            bw.Write(ScanPoints[i].Y);
            bw.Write(ScanPoints[i].Z);
        }

        bw.Flush();

        HeaderSize = fs.Position;
    }
}
