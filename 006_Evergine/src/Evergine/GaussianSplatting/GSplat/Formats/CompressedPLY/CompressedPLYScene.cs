/*
 * Loads a compressed PLY splat file. The header is parsed into a PLYHeader and the stream is left
 * at the binary data, then the chunk records, the packed vertex words and optional byte SH rows
 * are copied into unmanaged memory in that order. DecompressSplats turns each packed vertex into a
 * Splat using its chunk's bounds and builds a pinned array of centers, which the sorter and
 * GetCentersData receive by address. SH bytes are rearranged into fixed 45-byte per-splat slots
 * that GetSHData exposes and FillSHData repacks into four UInt4 arrays. Destroy frees the
 * unmanaged blocks and the pin.
 */
using Evergine.Common.Graphics;
using Evergine.GaussianSplatting.GSplat.Formats.Splat;
using Evergine.Mathematics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;

namespace Evergine.GaussianSplatting.GSplat.Formats.CompressedPLY;

public class CompressedPLYScene : GSplatScene
{
    /// <summary>
    /// Upper bound on the header bytes scanned for the terminator; if the terminator is not inside
    /// the first 2048 bytes, ParseHeader throws.
    /// </summary>
    private const int MaxPLYHeaderSize = 0x800;

    /// <summary>
    /// Equals sqrt(2), about 1.414; UnpackRot uses it to scale each 10-bit component from [-0.5,
    /// 0.5] to about [-0.707, 0.707].
    /// </summary>
    private static readonly float norm = 1.0f / (MathF.Sqrt(2.0f) * 0.5f);

    /// <summary>
    /// Stays 0 unless ValidateSHInformation finds an sh element with exactly one row per vertex.
    /// </summary>
    private uint sceneSHBands = 0;
    private Vector3[] centers;
    /// <summary>
    /// Pins centers so that the address given to the sorter and returned by GetCentersData stays
    /// valid until Destroy frees the handle.
    /// </summary>
    private GCHandle centersGCHandle;
    /// <summary>
    /// Unmanaged copies of the raw chunk block, the raw vertex block and the SH slots; 0 means the
    /// block is not allocated.
    /// </summary>
    private nint chunkDataPtr;
    private nint vertexDataPtr;
    private nint shDataPtr;
    private Splat.Splat[] decompressedSplats;
    public override uint SceneSHBands => sceneSHBands;

    public PLYHeader PLYHeader { get; private set; }

    public int NumChunks { get; protected set; }

    private static readonly byte[] EndHeaderBytes = new byte[] {
        0x0A, 0x65, 0x6E, 0x64, 0x5F, 0x68, 0x65, 0x61, 0x64, 0x65, 0x72, 0x0A
    }; // "\nend_header\n"

    /// <summary>
    /// Checks the three-byte magic without regard to case, then scans header lines for an element
    /// chunk line before end_header. The finally block rewinds the stream to 0 on every exit,
    /// including a true result or an exception.
    /// </summary>
    public static bool IsPLYCompressedFile(Stream stream)
    {
        try
        {
            stream.Seek(0, SeekOrigin.Begin);

            byte[] header = new byte[3];
            if (stream.Read(header, 0, header.Length) < header.Length ||
                Encoding.ASCII.GetString(header).ToLowerInvariant() != "ply")
            {
                return false;
            }

            stream.Seek(0, SeekOrigin.Begin);

            // leaveOpen keeps the caller's stream usable after the reader is disposed.
            using var reader = new StreamReader(stream, Encoding.ASCII, true, 1024, leaveOpen: true);

            string line;
            while ((line = reader.ReadLine()) is not null)
            {
                if (line.StartsWith("element chunk", StringComparison.Ordinal))
                {
                    return true;
                }
                else if (line.StartsWith("end_header", StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return false;
        }
        finally
        {
            stream.Seek(0, SeekOrigin.Begin);
        }
    }

    public override bool LoadData(Stream stream)
    {
        // Must run first, because it leaves the stream at the start of the binary data that
        // ReadData consumes.
        this.PLYHeader = ParseHeader(stream);

        if (this.PLYHeader.Comments?.Count > 0)
        {
            Comments.AddRange(this.PLYHeader.Comments);
        }

        if (!this.PLYHeader.IsCompressed)
        {
            Trace.TraceWarning("PLY file must be a valid Compressed PLY file.");
            return false;
        }

        // Each check needs every listed name to be present; extra properties are allowed.
        if (!ValidateProperties(this.PLYHeader, "chunk", chunkProperties) ||
            !ValidateProperties(this.PLYHeader, "vertex", vertexProperties))
        {
            Trace.TraceWarning("PLY file must contain the following properties: " +
                               string.Join(", ", chunkProperties));
            return false;
        }

        // Sets sceneSHBands before ReadData runs, since ReadData reads SH rows only inside its
        // HasSHInformation branch.
        ValidateSHInformation();

        return this.ReadData(stream);
    }

    private void ValidateSHInformation()
    {
        var vertexElement = this.PLYHeader.GetElement("vertex");
        var shElement = this.PLYHeader.GetElement("sh");
        // A missing sh element yields null, which never equals the vertex count, so the bands stay
        // 0.
        if (shElement?.Count == vertexElement.Count)
        {
            int shCount = 0;
            // Counts f_rest_ properties from index 0 while each one exists with type uchar, and
            // stops at the first gap or other type.
            for (int i = 0; i < 45; ++i)
            {
                if (!shElement.GetProperty($"f_rest_{i}", out var property) ||
                    property.Type != "uchar")
                {
                    break;
                }
                ++shCount;
            }

            // 9, 24 and 45 properties mark 1, 2 and 3 bands. For example, 24 properties give 2
            // bands and 8 give 0.
            sceneSHBands = (uint)(shCount < 9 ? 0 : (shCount < 24 ? 1 : (shCount < 45 ? 2 : 3)));
        }
    }

    /// <summary>
    /// Blocks are read back to back in file order: chunks, then vertices, then SH. Reading them in
    /// another order would misplace every block that follows.
    /// </summary>
    private bool ReadData(Stream stream)
    {
        var chunkElement = this.PLYHeader.GetElement("chunk");
        this.NumChunks = chunkElement.Count;
        // Stride counts 4 bytes per property, so a chunk element with 12 float properties gives 48
        // bytes per chunk.
        int chunkDataSize = this.NumChunks * chunkElement.Stride;
        chunkDataPtr = Marshal.AllocHGlobal(chunkDataSize);
        CopyToPtr(stream, chunkDataSize, chunkDataPtr);

        var vertexElement = this.PLYHeader.GetElement("vertex");
        this.NumSplats = vertexElement.Count;
        int vertexDataSize = this.NumSplats * vertexElement.Stride;
        vertexDataPtr = Marshal.AllocHGlobal(vertexDataSize);
        CopyToPtr(stream, vertexDataSize, vertexDataPtr);

        if (this.HasSHInformation)
        {
            var shElement = this.PLYHeader.GetElement("sh");
            if (this.NumSplats != shElement.Count)
            {
                Trace.TraceWarning("SH data count does not match the number of splats in the file.");
                return false;
            }

            // Each SH property is a single byte. For example, 24 properties give 8 coefficients
            // per channel and a 24-byte row per splat.
            int shProperties = shElement.NumProperties;
            int shCoeffs = shProperties / 3;
            // checked turns an overflowing size into an OverflowException rather than a buffer
            // that is too small.
            var shRows = new byte[checked(NumSplats * shProperties)];
            stream.ReadExactly(shRows);
            shDataPtr = Marshal.AllocHGlobal(checked(NumSplats * 45)); // 15 SH * 3 properties
            unsafe
            {
                // The file holds shCoeffs R, then G, then B values per splat; each splat's slot
                // keeps them at offsets 0, 15 and 30, and coefficients of missing bands stay zero.
                var shSlots = new Span<byte>((byte*)shDataPtr, NumSplats * 45);
                // Clearing first leaves the coefficients beyond shCoeffs at 0.
                shSlots.Clear();
                for (int i = 0; i < NumSplats; i++)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        // With shCoeffs 8, splat 2's green run starts at row byte 2*24+8 = 56 and
                        // lands at slot byte 2*45+15 = 105.
                        shRows.AsSpan((i * shProperties) + (c * shCoeffs), Math.Min(shCoeffs, 15)).CopyTo(shSlots.Slice((i * 45) + (c * 15)));
                    }
                }
            }
        }

        // Needs both the chunk block and the vertex block already copied.
        this.DecompressSplats();
        return true;
    }

    /// <summary>
    /// Unpacks every vertex into a <see cref="Splat.Splat"/> with the bounds of its chunk of 256
    /// splats, and pins the centers for the sorter.
    /// </summary>
    private unsafe void DecompressSplats()
    {
        int chunkStride = this.PLYHeader.GetElement("chunk").Stride;
        int vertexStride = this.PLYHeader.GetElement("vertex").Stride;
        // 72 bytes means at least 18 chunk properties. A 48-byte chunk has no color bounds, so
        // vertex colors are used without rescaling.
        bool hasChunkColor = chunkStride >= Unsafe.SizeOf<PLYChunkExtended>();
        this.decompressedSplats = new Splat.Splat[this.NumSplats];
        this.centers = new Vector3[this.NumSplats];

        for (int i = 0; i < this.NumSplats; i++)
        {
            // Each chunk covers 256 consecutive splats; for example, splat 600 uses chunk 2 at
            // byte 2*chunkStride. The ref reads raw memory as PLYChunkExtended, and its color
            // fields are touched only when hasChunkColor is true.
            ref PLYChunkExtended chunk = ref *(PLYChunkExtended*)((byte*)this.chunkDataPtr + ((i / 256) * chunkStride));
            ref PLYPackedVertex vertex = ref *(PLYPackedVertex*)((byte*)this.vertexDataPtr + (i * vertexStride));
            ref Splat.Splat splat = ref this.decompressedSplats[i];

            Unpack111011(vertex.PackedPosition, out Vector3 position);
            // The unit value from the vertex is interpolated between the chunk's position bounds;
            // with min x -2, max x 2 and 0.5, x becomes 0.
            GSplatHelpers.Lerp(ref chunk.MinPosition, ref chunk.MaxPosition, ref position, out splat.Position);

            UnpackRot(vertex.PackedRotation, out Quaternion rotation);
            splat.PackRotation(ref rotation);

            Unpack111011(vertex.PackedScale, out Vector3 scale);
            // Scale bounds are interpolated in log space and then exponentiated, so a log value of
            // 0 gives a scale of 1.
            GSplatHelpers.Lerp(ref chunk.MinScale, ref chunk.MaxScale, ref scale, out Vector3 logScale);
            splat.Scale = new Vector3(MathF.Exp(logScale.X), MathF.Exp(logScale.Y), MathF.Exp(logScale.Z));

            Unpack8888(vertex.PackedColor, out Vector4 color);
            if (hasChunkColor)
            {
                // The color is interpolated into the chunk's color range in place.
                GSplatHelpers.Lerp(ref chunk.MinColor, ref chunk.MaxColor, ref color, ref color);
            }

            splat.PackedColor = new Evergine.Common.Graphics.Color(
                (byte)GSplatHelpers.PackUnorm(color.X, 8),
                (byte)GSplatHelpers.PackUnorm(color.Y, 8),
                (byte)GSplatHelpers.PackUnorm(color.Z, 8),
                (byte)GSplatHelpers.PackUnorm(color.W, 8));

            this.centers[i] = splat.Position;
        }

        // Pinning happens once, after the array is complete; Destroy releases the handle.
        this.centersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
    }

    private static bool ValidateProperties(PLYHeader header, string element, List<string> expectedProperties)
    {
        // Merges property names across every element with this name. A missing element gives an
        // empty set, which fails unless nothing is expected.
        var actualProperties = header.Elements
            .Where(e => e.Name == element)
            .SelectMany(e => e.Properties.Select(p => p.Name))
            .ToHashSet();

        return expectedProperties.All(p => actualProperties.Contains(p));
    }

    private static PLYHeader ParseHeader(Stream stream)
    {
        PLYHeader header = new PLYHeader();
        // The reader buffers ahead of the lines it returns, so the stream position after the loop
        // can be past the header; the byte search below sets the exact data offset.
        using (var reader = new StreamReader(stream, Encoding.ASCII, true, 1024, leaveOpen: true))
        {
            string line;
            bool isReadingHeader = true;

            while ((line = reader.ReadLine()) is not null)
            {
                // Only lines that do not start with ply are matched by prefix, until end_header
                // stops the loop.
                if (isReadingHeader && !line.StartsWith("ply", StringComparison.OrdinalIgnoreCase))
                {
                    if (line.StartsWith("format"))
                    {
                        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        header.Format = parts[1];
                        header.Version = parts[2];
                    }
                    else if (line.StartsWith("comment"))
                    {
                        // Drops the 8-character prefix, the word comment plus its space.
                        header.Comments.Add(line.Substring(8));
                    }
                    else if (line.StartsWith("element"))
                    {
                        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        header.Elements.Add(new PLYHeader.Element()
                        {
                            Name = parts[1],
                            Count = int.Parse(parts[2])
                        });
                    }
                    else if (line.StartsWith("property"))
                    {
                        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        // Properties attach to the most recent element, so a property line before
                        // any element line throws.
                        header.Elements[^1].Properties.Add(new PLYHeader.Property()
                        {
                            Type = parts[1],
                            Name = parts[2]
                        });
                    }
                    else if (line.StartsWith("end_header"))
                    {
                        isReadingHeader = false;
                        break;
                    }
                }
            }

            // Safely locate "end_header\n" within the initial header bytes without copying the entire file.
            // PLY headers are ASCII and typically very small, so a bounded read is sufficient.
            stream.Position = 0;
            var headerBuffer = new byte[MaxPLYHeaderSize];
            // With throwOnEndOfStream false, a file shorter than the buffer is read whole and the
            // rest of the buffer stays zero.
            stream.ReadAtLeast(headerBuffer, MaxPLYHeaderSize, throwOnEndOfStream: false);

            // Find returns the first match, so an earlier copy of the sequence would win.
            var endHeaderIndex = Find(headerBuffer, EndHeaderBytes);
            if (endHeaderIndex == -1)
            {
                throw new InvalidDataException("Invalid PLY file: end_header not found.");
            }

            // Move the stream position just after the header terminator so subsequent reads
            // of binary data start at the correct location without needing another full-file copy.
            endHeaderIndex += EndHeaderBytes.Length; // skip past "\nend_header\n"
            stream.Position = endHeaderIndex;
        }

        return header;
    }

    protected override void FillTextureData(GSplatHelpers.ColorHalf[] colorData, GSplatHelpers.TransformA[] transformAData, GSplatHelpers.TransformB[] transformBData, out BoundingBox aabb)
        => SplatScene.FillTextureData(this.decompressedSplats, colorData, transformAData, transformBData, out aabb);

    public override Span<Splat.Splat> GetSplats() => this.decompressedSplats;

    /// <summary>
    /// Hands the sorter the pinned centers with a 12-byte stride and one entry per splat, plus the
    /// texture's pixel count as the buffer size.
    /// </summary>
    protected override void SetupSorterInternal()
    {
        var chunkElement = this.PLYHeader.GetElement("chunk");
        var vertexElement = this.PLYHeader.GetElement("vertex");

        splatSorter.Init(centersGCHandle.AddrOfPinnedObject(),
                         (uint)Marshal.SizeOf<Vector3>(),
                         (uint)centers.Length,
                         (uint)(TextureSize.Width * TextureSize.Height));
    }

    private static unsafe void CopyToPtr(Stream stream, int dataSize, nint dataPtr)
    {
        Span<byte> dataSpan = new((void*)dataPtr, dataSize);
        // ReadExactly throws if the stream ends before dataSize bytes are read.
        stream.ReadExactly(dataSpan);
    }

    private Size EvalTextureSize(int count)
    {
        var width = (int)Math.Ceiling(Math.Sqrt(count));
        var height = (int)Math.Ceiling((float)count / width);
        return new Size(width, height);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static float UnpackUnorm(uint value, int bits)
    {
        // t is the all-ones mask for the width; 11 bits give 2047, so 1023 maps to about 0.4998.
        int t = (1 << bits) - 1;
        return (value & t) / (float)t;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Pack8888(uint value, out Vector4 result)
    {
        result.X = UnpackUnorm(value >> 24, 8);
        result.Y = UnpackUnorm(value >> 16, 8);
        result.Z = UnpackUnorm(value >> 8, 8);
        result.W = UnpackUnorm(value, 8);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Unpack8888(uint value, out Vector4 result)
    {
        // X comes from the top byte and W from the lowest; a byte of 255 gives 1.
        result.X = UnpackUnorm(value >> 24, 8);
        result.Y = UnpackUnorm(value >> 16, 8);
        result.Z = UnpackUnorm(value >> 8, 8);
        result.W = UnpackUnorm(value, 8);
    }

    /// <summary>
    /// Bits 21-31 give X (11 bits), bits 11-20 give Y (10 bits) and bits 0-10 give Z (11 bits),
    /// each in [0, 1] for interpolation between chunk bounds.
    /// </summary>
    public static void Unpack111011(uint value, out Vector3 result)
    {
        result.X = UnpackUnorm(value >> 21, 11);
        result.Y = UnpackUnorm(value >> 11, 10);
        result.Z = UnpackUnorm(value, 11);
    }

    private static int Find(byte[] buffer, byte[] search)
    {
        // Last start index where the pattern still fits; a 2048-byte buffer and a 12-byte pattern
        // give 2036. Returns -1 when the pattern is absent.
        int outerLimit = buffer.Length - search.Length;

        for (int outer = 0; outer <= outerLimit; outer++)
        {
            var inner = 0;
            while (inner < search.Length)
            {
                if (buffer[outer + inner] != search[inner])
                {
                    break;
                }
                inner++;
            }

            if (inner == search.Length)
            {
                return outer;
            }
        }

        return -1;
    }

    /// <summary>
    /// Each output array needs at least NumSplats entries; nothing is written when there is no SH
    /// data.
    /// </summary>
    protected override void FillSHData(UInt4[] sh12to15Data,
                                       UInt4[] sh8to11Data,
                                       UInt4[] sh4to7Data,
                                       UInt4[] sh1to3Data)
    {
        if (!HasSHInformation)
        {
            return;
        }

        var shElement = this.PLYHeader.GetElement("sh");
        unsafe
        {
            byte* shDataStart = (byte*)shDataPtr;
            var splatCount = NumSplats;
            var shProperties = shElement.NumProperties;
            UInt4 sh1to3 = default;
            UInt4 sh4to7;
            UInt4 sh8to11;
            UInt4 sh12to15;

            Span<PackedSHDataExtended> shData = stackalloc PackedSHDataExtended[15];
            for (int i = 0; i < NumSplats; ++i)
            {
                // Gathers one coefficient's R, G and B bytes from the three 15-byte channel runs
                // into a single word.
                byte* currShDataStart = shDataStart + (i * 45); // 15 SH * 3 properties
                for (int j = 0; j < 15; ++j)
                {
                    shData[j].X = currShDataStart[j];
                    shData[j].Y = currShDataStart[15 + j];
                    shData[j].Z = currShDataStart[30 + j];
                }

                // sh1to3.X is never assigned and stays 0. Coefficients 0-2 fill Y-W, and
                // coefficients 3-14 fill the other three words in order.
                sh1to3.Y = shData[0].ToUInt;
                sh1to3.Z = shData[1].ToUInt;
                sh1to3.W = shData[2].ToUInt;
                sh4to7.X = shData[3].ToUInt;
                sh4to7.Y = shData[4].ToUInt;
                sh4to7.Z = shData[5].ToUInt;
                sh4to7.W = shData[6].ToUInt;
                sh8to11.X = shData[7].ToUInt;
                sh8to11.Y = shData[8].ToUInt;
                sh8to11.Z = shData[9].ToUInt;
                sh8to11.W = shData[10].ToUInt;
                sh12to15.X = shData[11].ToUInt;
                sh12to15.Y = shData[12].ToUInt;
                sh12to15.Z = shData[13].ToUInt;
                sh12to15.W = shData[14].ToUInt;

                sh1to3Data[i] = sh1to3;
                sh4to7Data[i] = sh4to7;
                sh8to11Data[i] = sh8to11;
                sh12to15Data[i] = sh12to15;
            }
        }
    }

    protected override void Destroy()
    {
        base.Destroy();

        // Each pointer is zeroed after it is freed, and the handle is freed only while allocated,
        // so a second Destroy frees nothing twice.
        if (chunkDataPtr != 0)
        {
            Marshal.FreeHGlobal(chunkDataPtr);
            chunkDataPtr = 0;
        }

        if (vertexDataPtr != 0)
        {
            Marshal.FreeHGlobal(vertexDataPtr);
            vertexDataPtr = 0;
        }

        if (shDataPtr != 0)
        {
            Marshal.FreeHGlobal(shDataPtr);
            shDataPtr = 0;
        }

        if (centersGCHandle.IsAllocated)
        {
            centersGCHandle.Free();
        }
    }

    /// <summary>
    /// The top two bits choose which quaternion slot receives d, the component rebuilt from unit
    /// length; the three stored 10-bit values fill the other slots.
    /// </summary>
    public static void UnpackRot(uint value, out Quaternion q)
    {
        float a = (UnpackUnorm(value >> 20, 10) - 0.5f) * norm;
        float b = (UnpackUnorm(value >> 10, 10) - 0.5f) * norm;
        float c = (UnpackUnorm(value, 10) - 0.5f) * norm;
        // Stored values near the midpoint give a, b and c near 0, so d is near 1 and case 0 yields
        // nearly the identity.
        float d = MathF.Sqrt(1.0f - (a * a + b * b + c * c));

        switch (value >> 30)
        {
            case 0: q = new Quaternion(a, b, c, d); break;
            case 1: q = new Quaternion(d, b, c, a); break;
            case 2: q = new Quaternion(b, d, c, a); break;
            case 3: q = new Quaternion(b, c, d, a); break;
            default: q = Quaternion.Identity; break;
        }
    }

    /// <summary>
    /// Describes the centers buffer as one float3 position per element.
    /// </summary>
    private static readonly LayoutDescription CentersLayout =
                                new LayoutDescription()
                                .Add(new ElementDescription(ElementFormat.Float3,
                                                            ElementSemanticType.Position));

    /// <summary>
    /// Returns false with zeroed outputs when the scene is not valid. Otherwise it returns the
    /// pinned address and 12 bytes per splat; for example, 1000 splats give 12000 bytes.
    /// </summary>
    public override bool GetCentersData(out nint centersDataPtr, out uint centersDataSize, out LayoutDescription layoutDescription)
    {
        if (!this.IsValid)
        {
            centersDataPtr = 0;
            centersDataSize = 0;
            layoutDescription = null;
            return false;
        }

        centersDataPtr = centersGCHandle.AddrOfPinnedObject();
        centersDataSize = (uint)(Unsafe.SizeOf<Vector3>() * centers.Length);

        layoutDescription = CentersLayout;
        return true;
    }

    public override unsafe Span<byte> GetSHData()
    {
        // Empty when the SH block was never allocated or the scene has no SH bands.
        if (this.shDataPtr == 0 || !HasSHInformation)
        {
            return Span<byte>.Empty;
        }

        return new Span<byte>((void*)shDataPtr, NumSplats * 45);
    }

    /// <summary>
    /// Names that every chunk element must declare; color bounds are not required.
    /// </summary>
    private static readonly List<string> chunkProperties =
    [
        "min_x", "min_y", "min_z",
        "max_x", "max_y", "max_z",
        "min_scale_x", "min_scale_y", "min_scale_z",
        "max_scale_x", "max_scale_y", "max_scale_z"
    ];

    /// <summary>
    /// The four packed words that every vertex element must declare.
    /// </summary>
    private static readonly List<string> vertexProperties =
    [
        "packed_position", "packed_rotation", "packed_scale", "packed_color"
    ];
}
