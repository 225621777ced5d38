/*
 * Moves a block of point records between memory and a headerless data file by raw byte copy: Read
 * unpacks a whole file into CloudPoint values, Write copies points straight from a pointer, and
 * both tie byte length to the in-memory size of CloudPoint.
 */
using PointCloud.Data;
using PointCloud.Data.PointBase;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EPC;

internal class EPCChunk
{
    internal CloudPoint[] PointData;

    internal long PointCount = 0;
    internal long Length = 0;

    public EPCChunk(long pointCount)
    {
        // Create the buffers
        PointData = new CloudPoint[pointCount];
        PointCount = pointCount;
    }

    internal static unsafe EPCChunk Read(string filePath)
    {
        using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        fs.Seek(0, SeekOrigin.Begin);
        return Read(fs);
    }

    internal static unsafe EPCChunk Read(Stream fs)
    {
        int structSize = Unsafe.SizeOf<CloudPoint>();
        var bytesCount = (int)fs.Length;
        // Trailing bytes that do not fill a whole point are dropped; e.g. a 50-byte file with a
        // 16-byte point gives 3 points.
        var pointCount = (long)bytesCount / structSize;
        using var br = new BinaryReader(fs);
        var result = new EPCChunk(pointCount);

        // Pinning keeps the buffer fixed while a raw address walks through it one struct at a
        // time; the handle is freed once the last point is copied.
        var handle = GCHandle.Alloc(br.ReadBytes(bytesCount), GCHandleType.Pinned);
        IntPtr address = handle.AddrOfPinnedObject();
        for (var i = 0; i < result.PointCount; ++i)
        {
            result.PointData[i] = Marshal.PtrToStructure<CloudPoint>(address);
            address += structSize;
        }
        handle.Free();

        result.Length = pointCount * structSize;

        return result;
    }

    internal unsafe void Write(string filePath, CloudPoint* points, long start = 0)
    {
        var byteLength = PointCount * Unsafe.SizeOf<CloudPoint>();

        using var ps = new FileStream(filePath, FileMode.OpenOrCreate);
        // Start 0 truncates the file; any other start overwrites from that offset, keeping earlier
        // bytes.
        if (start == 0)
        {
            ps.SetLength(0);
        }
        else
        {
            ps.Seek(start, SeekOrigin.Begin);
        }

        using var pw = new BinaryWriter(ps);
        pw.Write(new ReadOnlySpan<byte>(points, (int)byteLength));

        pw.Flush();

        Length = ps.Position - start;
    }
}
