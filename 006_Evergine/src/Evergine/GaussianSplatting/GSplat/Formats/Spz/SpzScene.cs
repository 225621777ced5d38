/*
 * Decodes an SPZ Gaussian-splat file into per-splat arrays for the renderer. LoadData reads the
 * whole stream and sends gzip data to the legacy path and everything else to the NGSP version 4
 * path, which has a header, a table of contents and one Zstd-compressed stream per attribute. Both
 * paths end in ReadSplats, which converts positions, scales, rotations, colours and SH
 * coefficients from RUB to RDF axes into splats, centers and shData. After a successful load,
 * splats and centers are pinned so SetupSorterInternal and GetCentersData can hand out raw
 * addresses, and Dispose releases those pins. FillTextureData and FillSHData later repack the
 * decoded data into the texture arrays passed in.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting.GSplat.Formats.Spz;

using Evergine.GaussianSplatting.GSplat.Formats.Splat;

/// <summary>
/// Gaussian splat scene decoded from a Niantic SPZ file.
/// </summary>
public class SpzScene : GSplatScene
{
    /// <summary>
    /// Compared with the first little-endian uint of the header on both the version 4 path and the
    /// inflated legacy path.
    /// </summary>
    private const uint NgspMagic = 0x5053474E; // NGSP
    /// <summary>
    /// Applies only to the non-gzip layout; the legacy gzip path accepts versions 1 to 3 instead.
    /// </summary>
    private const uint SupportedVersion = 4;
    /// <summary>
    /// Zeroth-order spherical-harmonic constant, used in ReadSplats as colour = SH_C0 * dc + 0.5.
    /// </summary>
    private const float SH_C0 = 0.28209479177387814f;
    /// <summary>
    /// Divisor in DecodeColor, so byte 255 decodes to (1 - 0.5) / 0.15 ≈ 3.33.
    /// </summary>
    private const float ColorScale = 0.15f;
    /// <summary>
    /// The three non-largest components of a unit quaternion have magnitudes of at most √½, so a
    /// 9-bit mantissa is scaled into 0..√½.
    /// </summary>
    private const float Sqrt1Over2 = 0.70710677f;

    /// <summary>
    /// One sign per SH coefficient, indexed 0..14 and applied to all three channels in ReadSHData;
    /// with only 15 entries, ReadSplats caps the loaded coefficients at 15.
    /// </summary>
    private static readonly float[] RubToRdfSHFlips =
    [
        -1, -1, 1,
        -1, 1, 1,
        -1, 1, -1,
        1, -1, -1,
        1, -1, 1,
    ];

    /// <summary>
    /// Each element of the centers buffer is a single float3 position; GetCentersData returns this
    /// layout.
    /// </summary>
    private static readonly LayoutDescription CentersLayout = new LayoutDescription()
        .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position));

    /// <summary>
    /// Decoded splats, pinned by splatsGCHandle once loading succeeds.
    /// </summary>
    private Splat[]? splats;
    /// <summary>
    /// Copy of each splat's converted position, kept in its own pinned array for the sorter and
    /// GetCentersData.
    /// </summary>
    private Vector3[]? centers;
    /// <summary>
    /// 45 bytes per splat, channel-major: byte channel * 15 + coefficient, quantized by QuantizeSH.
    /// Null when the scene has no SH bands.
    /// </summary>
    private byte[]? shData;
    private GCHandle splatsGCHandle;
    private GCHandle centersGCHandle;
    /// <summary>
    /// SH degree from the file, capped at 3.
    /// </summary>
    private uint sceneSHBands;

    public override uint SceneSHBands => this.sceneSHBands;

    /// <summary>
    /// Returns true for either the NGSP magic or the gzip bytes 0x1F 0x8B, so any gzip stream
    /// matches. Needs a seekable stream, and the finally block rewinds it for the caller.
    /// </summary>
    public static bool IsSpzFile(Stream stream)
    {
        try
        {
            stream.Seek(0, SeekOrigin.Begin);
            Span<byte> header = stackalloc byte[4];
            // A stream shorter than four bytes is not SPZ.
            if (stream.Read(header) != header.Length)
            {
                return false;
            }

            return ReadUInt32(header) == NgspMagic || (header[0] == 0x1F && header[1] == 0x8B);
        }
        finally
        {
            stream.Seek(0, SeekOrigin.Begin);
        }
    }

    public override bool LoadData(Stream stream)
    {
        byte[] compressedData;
        // Both paths need random access to the bytes, so the whole stream is copied into memory
        // from position 0, whatever its current position.
        using (var ms = new MemoryStream())
        {
            stream.Seek(0, SeekOrigin.Begin);
            stream.CopyTo(ms);
            compressedData = ms.ToArray();
        }

        if (compressedData.Length >= 2 && compressedData[0] == 0x1F && compressedData[1] == 0x8B)
        {
            return this.LoadLegacyGzipData(compressedData);
        }

        // The version 4 path needs the full 32-byte header before NgspHeader.Read can slice it.
        if (compressedData.Length < NgspHeader.Size)
        {
            Trace.TraceWarning("SPZ file is too short.");
            return false;
        }

        var header = NgspHeader.Read(compressedData.AsSpan(0, NgspHeader.Size));
        if (header.Magic != NgspMagic)
        {
            Trace.TraceWarning("SPZ file must start with NGSP magic or a gzip legacy SPZ stream.");
            return false;
        }

        if (header.Version != SupportedVersion)
        {
            Trace.TraceWarning($"SPZ version {header.Version} is not supported. Only version {SupportedVersion} is supported.");
            return false;
        }

        // Degree 4 is accepted here, but only its first 15 coefficients are kept later.
        if (header.ShDegree > 4)
        {
            Trace.TraceWarning($"SPZ SH degree {header.ShDegree} is not supported.");
            return false;
        }

        // checked makes a NumPoints above int.MaxValue throw OverflowException rather than return
        // false.
        int count = checked((int)header.NumPoints);
        int shDim = DimForDegree(header.ShDegree);
        // Version 4 always stores rotations as one 32-bit smallest-three value.
        int rotationSize = 4;
        // Expected uncompressed sizes in stream order: positions (3 axes × 3 bytes), alpha,
        // colour, scale, rotation. For 1000 points this is 9000, 1000, 3000, 3000, 4000, and
        // checked throws on overflow.
        var expectedStreams = new List<int>
        {
            checked(count * 3 * 3),
            count,
            checked(count * 3),
            checked(count * 3),
            checked(count * rotationSize),
        };

        // The SH stream exists only for degree above 0. For degree 3 it is 15 coefficients × 3
        // channels = 45 bytes per splat.
        if (shDim > 0)
        {
            expectedStreams.Add(checked(count * shDim * 3));
        }

        // The header must declare exactly the streams the degree implies, because
        // DecompressStreams checks each table entry against this list by index.
        if (header.NumStreams != expectedStreams.Count)
        {
            Trace.TraceWarning($"SPZ stream count mismatch. Expected {expectedStreams.Count}, found {header.NumStreams}.");
            return false;
        }

        var streams = DecompressStreams(compressedData, header, expectedStreams);
        if (streams is null)
        {
            return false;
        }

        // Degree 4 becomes 3 bands, which matches the 45-byte shData slot and the 15-entry flip
        // table.
        this.sceneSHBands = Math.Min(header.ShDegree, 3u);
        this.splats = new Splat[count];
        this.centers = new Vector3[count];
        this.shData = this.sceneSHBands > 0 ? new byte[count * 45] : null;

        // Version 4 always uses 24-bit fixed positions and smallest-three rotations.
        this.ReadSplats(streams, header, shDim, usesQuaternionSmallestThree: true, usesFloat16Positions: false);

        this.NumSplats = count;
        // The arrays are pinned only after they are fully filled, so the addresses used by
        // SetupSorterInternal and GetCentersData stay fixed until Dispose frees the handles.
        this.splatsGCHandle = GCHandle.Alloc(this.splats, GCHandleType.Pinned);
        this.centersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
        return true;
    }

    /// <summary>
    /// Passes the pinned centers pointer, a 12-byte Vector3 stride, the splat count and the texture
    /// capacity (width × height). LoadData must have succeeded first.
    /// </summary>
    protected override void SetupSorterInternal()
    {
        this.splatSorter.Init(
           this.centersGCHandle.AddrOfPinnedObject(),
           (uint)Marshal.SizeOf<Vector3>(),
           (uint)this.centers!.Length,
           (uint)(this.TextureSize.Width * this.TextureSize.Height));
    }

    /// <summary>
    /// For each splat, writes a half-float colour, the full-float position, the rotation and the
    /// scale into the three arrays at index i, and grows the bounding box from the positions.
    /// </summary>
    protected override void FillTextureData(GSplatHelpers.ColorHalf[] colorData, GSplatHelpers.TransformA[] transformAData, GSplatHelpers.TransformB[] transformBData, out BoundingBox aabb)
    {
        // The box starts inverted so the first position sets both corners; with zero splats it
        // stays at MaxValue/MinValue.
        Vector3 min = new Vector3(float.MaxValue);
        Vector3 max = new Vector3(float.MinValue);

        for (int i = 0; i < this.NumSplats; i++)
        {
            ref Splat splat = ref this.splats![i];

            ref GSplatHelpers.ColorHalf colorTexData = ref colorData[i];
            // The packed channels are 0–255, so dividing by 255 gives 0..1 before the half
            // conversion.
            colorTexData.R = GSplatHelpers.FloatToHalf(splat.PackedColor.R / 255f);
            colorTexData.G = GSplatHelpers.FloatToHalf(splat.PackedColor.G / 255f);
            colorTexData.B = GSplatHelpers.FloatToHalf(splat.PackedColor.B / 255f);
            colorTexData.A = GSplatHelpers.FloatToHalf(splat.PackedColor.A / 255f);

            ref GSplatHelpers.TransformA transformATexData = ref transformAData[i];
            transformATexData.P = splat.Position;
            Vector3.Min(ref min, ref transformATexData.P, out min);
            Vector3.Max(ref max, ref transformATexData.P, out max);

            splat.UnpackRotation(out Quaternion rotation);
            rotation.Normalize();
            // q and −q are the same rotation. Because W is never written, forcing W ≥ 0 lets the
            // stored X, Y and Z fix the quaternion.
            if (rotation.W < 0)
            {
                rotation *= -1;
            }

            Vector3 scale = splat.Scale;

            // Rotation X and Y go in TransformA; Z goes in TransformB.W, next to the three scale
            // values.
            transformATexData.A = GSplatHelpers.FloatToHalf(rotation.X);
            transformATexData.B = GSplatHelpers.FloatToHalf(rotation.Y);

            ref GSplatHelpers.TransformB transformBTexData = ref transformBData[i];
            transformBTexData.X = GSplatHelpers.FloatToHalf(scale.X);
            transformBTexData.Y = GSplatHelpers.FloatToHalf(scale.Y);
            transformBTexData.Z = GSplatHelpers.FloatToHalf(scale.Z);
            transformBTexData.W = GSplatHelpers.FloatToHalf(rotation.Z);
        }

        aabb = new BoundingBox(min, max);
    }

    /// <summary>
    /// Packs each coefficient's three channel bytes into one uint. Coefficients 0–2 go in
    /// sh1to3Data Y/Z/W (X is left as is), 3–6 in sh4to7Data, 7–10 in sh8to11Data and 11–14 in
    /// sh12to15Data. A null array skips its coefficients, but sh1to3Data must be present whenever
    /// shData exists.
    /// </summary>
    protected override void FillSHData(UInt4[]? sh12to15Data, UInt4[]? sh8to11Data, UInt4[]? sh4to7Data, UInt4[]? sh1to3Data)
    {
        if (this.shData is null)
        {
            return;
        }

        for (int i = 0; i < this.NumSplats; i++)
        {
            // Start of splat i's 45-byte slot in shData.
            int srcBase = i * 45;

            ref UInt4 dest1to3 = ref sh1to3Data![i];
            dest1to3.Y = this.PackSHCoeff(srcBase, 0);
            dest1to3.Z = this.PackSHCoeff(srcBase, 1);
            dest1to3.W = this.PackSHCoeff(srcBase, 2);

            if (sh4to7Data is not null)
            {
                ref UInt4 dest = ref sh4to7Data[i];
                dest.X = this.PackSHCoeff(srcBase, 3);
                dest.Y = this.PackSHCoeff(srcBase, 4);
                dest.Z = this.PackSHCoeff(srcBase, 5);
                dest.W = this.PackSHCoeff(srcBase, 6);
            }

            if (sh8to11Data is not null)
            {
                ref UInt4 dest = ref sh8to11Data[i];
                dest.X = this.PackSHCoeff(srcBase, 7);
                dest.Y = this.PackSHCoeff(srcBase, 8);
                dest.Z = this.PackSHCoeff(srcBase, 9);
                dest.W = this.PackSHCoeff(srcBase, 10);
            }

            if (sh12to15Data is not null)
            {
                ref UInt4 dest = ref sh12to15Data[i];
                dest.X = this.PackSHCoeff(srcBase, 11);
                dest.Y = this.PackSHCoeff(srcBase, 12);
                dest.Z = this.PackSHCoeff(srcBase, 13);
                dest.W = this.PackSHCoeff(srcBase, 14);
            }
        }
    }

    /// <summary>
    /// Returns false with a zero pointer, zero size and null layout when the scene is not valid.
    /// Otherwise the size is 12 bytes × splat count.
    /// </summary>
    public override bool GetCentersData(out nint centersDataPtr, out uint centersDataSize, out LayoutDescription layoutDescription)
    {
        if (!this.IsValid)
        {
            centersDataPtr = 0;
            centersDataSize = 0;
            layoutDescription = null!;
            return false;
        }

        centersDataPtr = this.centersGCHandle.AddrOfPinnedObject();
        centersDataSize = (uint)(Marshal.SizeOf<Vector3>() * this.centers!.Length);
        layoutDescription = CentersLayout;
        return true;
    }

    public override Span<Splat> GetSplats()
    {
        // A null splats array (before load or after Dispose) converts to an empty span.
        return this.splats;
    }

    public override Span<byte> GetSHData()
    {
        return this.shData ?? Span<byte>.Empty;
    }

    /// <summary>
    /// Drops the array references and frees each pin only if it is still allocated, which skips
    /// scenes that never loaded and handles already freed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        this.splats = null;
        this.centers = null;
        this.shData = null;

        if (this.splatsGCHandle.IsAllocated)
        {
            this.splatsGCHandle.Free();
        }

        if (this.centersGCHandle.IsAllocated)
        {
            this.centersGCHandle.Free();
        }
    }

    /// <summary>
    /// Inflates the whole gzip stream, checks the 16-byte header, then takes the attribute streams,
    /// stored uncompressed and back to back, and decodes them through ReadSplats like the version 4
    /// path.
    /// </summary>
    private bool LoadLegacyGzipData(byte[] compressedData)
    {
        byte[] inflatedData;
        using (var compressedStream = new MemoryStream(compressedData))
        using (var gzip = new GZipStream(compressedStream, CompressionMode.Decompress))
        using (var inflatedStream = new MemoryStream())
        {
            gzip.CopyTo(inflatedStream);
            inflatedData = inflatedStream.ToArray();
        }

        if (inflatedData.Length < LegacyHeader.Size)
        {
            Trace.TraceWarning("Legacy SPZ file is too short.");
            return false;
        }

        var legacyHeader = LegacyHeader.Read(inflatedData.AsSpan(0, LegacyHeader.Size));
        if (legacyHeader.Magic != NgspMagic)
        {
            Trace.TraceWarning("Legacy SPZ stream must contain NGSP magic after gzip decompression.");
            return false;
        }

        // Only versions 1, 2 and 3 of the legacy layout are accepted.
        if (legacyHeader.Version is < 1 or > 3)
        {
            Trace.TraceWarning($"Legacy SPZ version {legacyHeader.Version} is not supported.");
            return false;
        }

        if (legacyHeader.ShDegree > 4)
        {
            Trace.TraceWarning($"SPZ SH degree {legacyHeader.ShDegree} is not supported.");
            return false;
        }

        int count = checked((int)legacyHeader.NumPoints);
        int shDim = DimForDegree(legacyHeader.ShDegree);
        // Version 1 stores positions as three half floats (6 bytes); versions 2 and 3 use 24-bit
        // fixed point (9 bytes). Only version 3 uses 4-byte smallest-three rotations; earlier
        // versions use 3 bytes.
        bool usesFloat16Positions = legacyHeader.Version == 1;
        bool usesQuaternionSmallestThree = legacyHeader.Version >= 3;
        int positionSize = usesFloat16Positions ? 3 * 2 : 9;
        int rotationSize = usesQuaternionSmallestThree ? 4 : 3;

        // The SH stream is always listed here, with size 0 at degree 0. Example: 100 points,
        // version 2, degree 1 gives 900, 100, 300, 300, 300, 900.
        var expectedStreams = new List<int>
        {
            checked(count * positionSize),
            count,
            checked(count * 3),
            checked(count * 3),
            checked(count * rotationSize),
            checked(count * shDim * 3),
        };

        // Continuing that example, 16 + 2800 = 2816 bytes are required. Extra trailing bytes are
        // allowed, since this is only a lower bound.
        int expectedSize = LegacyHeader.Size;
        foreach (int streamSize in expectedStreams)
        {
            expectedSize = checked(expectedSize + streamSize);
        }

        if (inflatedData.Length < expectedSize)
        {
            Trace.TraceWarning("Legacy SPZ stream ended before all attribute data could be read.");
            return false;
        }

        // Copies each stream out in order, advancing offset by its length.
        var streams = new byte[expectedStreams.Count][];
        int offset = LegacyHeader.Size;
        for (int i = 0; i < expectedStreams.Count; i++)
        {
            streams[i] = new byte[expectedStreams[i]];
            System.Buffer.BlockCopy(inflatedData, offset, streams[i], 0, streams[i].Length);
            offset += streams[i].Length;
        }

        this.sceneSHBands = Math.Min(legacyHeader.ShDegree, 3u);
        this.splats = new Splat[count];
        this.centers = new Vector3[count];
        this.shData = this.sceneSHBands > 0 ? new byte[count * 45] : null;

        // Builds an NgspHeader so ReadSplats can be shared. ReadSplats reads only FractionalBits
        // from it, so NumStreams and TocByteOffset stay zero.
        var header = new NgspHeader
        {
            Magic = legacyHeader.Magic,
            Version = legacyHeader.Version,
            NumPoints = legacyHeader.NumPoints,
            ShDegree = legacyHeader.ShDegree,
            FractionalBits = legacyHeader.FractionalBits,
            Flags = legacyHeader.Flags,
        };

        this.ReadSplats(streams, header, shDim, usesQuaternionSmallestThree, usesFloat16Positions);

        this.NumSplats = count;
        this.splatsGCHandle = GCHandle.Alloc(this.splats, GCHandleType.Pinned);
        this.centersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
        return true;
    }

    /// <summary>
    /// Decodes every splat from the attribute streams, taken by index in the order both loaders
    /// use. sh is taken only when shDim &gt; 0, so a legacy degree-0 empty stream at index 5 is
    /// ignored.
    /// </summary>
    private void ReadSplats(byte[][] streams, NgspHeader header, int shDim, bool usesQuaternionSmallestThree, bool usesFloat16Positions)
    {
        byte[] positions = streams[0];
        byte[] alphas = streams[1];
        byte[] colors = streams[2];
        byte[] scales = streams[3];
        byte[] rotations = streams[4];
        byte[]? sh = shDim > 0 ? streams[5] : null;
        // Fixed-point positions are divided by 2^FractionalBits; with 12 bits, a raw 4096 becomes
        // 1.0.
        float positionScale = 1f / (1 << header.FractionalBits);
        // shData holds 15 coefficients per channel, so a degree-4 file's remaining 9 coefficients
        // are skipped.
        int shCoefficientsToLoad = Math.Min(shDim, 15);

        for (int i = 0; i < this.splats!.Length; i++)
        {
            ref Splat splat = ref this.splats[i];

            Vector3 position;
            if (usesFloat16Positions)
            {
                // Half-float positions are used as they are, without the fractional-bit scale.
                int positionOffset = i * 3 * sizeof(UInt16);
                position = new Vector3(
                    ReadFloat16(positions, positionOffset),
                    ReadFloat16(positions, positionOffset + 2),
                    ReadFloat16(positions, positionOffset + 4));
            }
            else
            {
                int positionOffset = i * 9;
                position = new Vector3(
                    ReadFixed24(positions, positionOffset) * positionScale,
                    ReadFixed24(positions, positionOffset + 3) * positionScale,
                    ReadFixed24(positions, positionOffset + 6) * positionScale);
            }

            // SPZ uses RUB coordinates. The current scene format uses RDF coordinates.
            position.Y = -position.Y;
            position.Z = -position.Z;
            splat.Position = position;
            // Same converted position, kept for the sorter's centers buffer.
            this.centers![i] = position;

            int scaleOffset = i * 3;
            // Log-encoded scale: exp(b / 16 − 10), so byte 160 gives 1.0 and byte 0 gives e^−10.
            splat.Scale = new Vector3(
                MathF.Exp((scales[scaleOffset] / 16.0f) - 10.0f),
                MathF.Exp((scales[scaleOffset + 1] / 16.0f) - 10.0f),
                MathF.Exp((scales[scaleOffset + 2] / 16.0f) - 10.0f));

            int rotationOffset = i * (usesQuaternionSmallestThree ? 4 : 3);
            Quaternion rotation = usesQuaternionSmallestThree
                ? UnpackQuaternionSmallestThree(rotations.AsSpan(rotationOffset, 4))
                : UnpackQuaternionFirstThree(rotations.AsSpan(rotationOffset, 3));

            // Negating the Y and Z axes is a half-turn about X, which negates the quaternion's Y
            // and Z components; this keeps rotations consistent with the flipped positions.
            rotation.Y = -rotation.Y;
            rotation.Z = -rotation.Z;
            splat.PackRotation(ref rotation);

            int colorOffset = i * 3;
            // The byte is decoded to the DC coefficient and then turned into a display colour.
            // Byte 128 gives about 0.504, which becomes 128; byte 255 gives about 1.44, which is
            // clamped to 255.
            byte r = ToByte((SH_C0 * DecodeColor(colors[colorOffset])) + 0.5f);
            byte g = ToByte((SH_C0 * DecodeColor(colors[colorOffset + 1])) + 0.5f);
            byte b = ToByte((SH_C0 * DecodeColor(colors[colorOffset + 2])) + 0.5f);
            // Alpha is kept as the raw stored byte.
            byte a = alphas[i];
            splat.PackedColor = new Color(r, g, b, a);

            // shData is null at degree 0, so no SH is read.
            if (this.shData is not null)
            {
                this.ReadSHData(i, sh, shDim, shCoefficientsToLoad);
            }
        }
    }

    /// <summary>
    /// The source is coefficient-major with interleaved channels (coefficient * 3 + channel) and a
    /// stride of shDim * 3 per splat, so degree 4 uses 72 bytes. The destination is channel-major
    /// (channel * 15 + coefficient) in a 45-byte slot.
    /// </summary>
    private void ReadSHData(int splatIndex, byte[]? sh, int shDim, int shCoefficientsToLoad)
    {
        int srcBase = splatIndex * shDim * 3;
        int destBase = splatIndex * 45;

        for (int coefficient = 0; coefficient < shCoefficientsToLoad; coefficient++)
        {
            float rubToRdfFlip = RubToRdfSHFlips[coefficient];

            for (int channel = 0; channel < 3; channel++)
            {
                float value = DecodeSH(sh![srcBase + (coefficient * 3) + channel]);

                // SPZ SH coefficients are stored in RUB; convert them to the RDF scene space.
                value *= rubToRdfFlip;

                // QuantizeSH maps [−4, 4] onto 0..255.
                shData![destBase + (channel * 15) + coefficient] = QuantizeSH(value);
            }
        }
    }

    /// <summary>
    /// Gathers the R, G and B bytes of one coefficient from offsets +0, +15 and +30 into
    /// 0x00BBGGRR. For example, splat 1, coefficient 2 reads bytes 47, 62 and 77.
    /// </summary>
    private uint PackSHCoeff(int srcBase, int coefficient)
    {
        return (uint)this.shData![srcBase + coefficient] |
            ((uint)this.shData[srcBase + 15 + coefficient] << 8) |
            ((uint)this.shData[srcBase + (15 * 2) + coefficient] << 16);
    }

    /// <summary>
    /// The table of contents at TocByteOffset has a 16-byte entry per stream (compressed size, then
    /// uncompressed size, both u64), and the payloads follow it back to back in table order.
    /// Returns null with a warning if any size check or decompression fails.
    /// </summary>
    private static byte[][]? DecompressStreams(byte[] data, NgspHeader header, List<int> expectedStreams)
    {
        int tocSize = header.NumStreams * StreamTocEntry.Size;
        // A TocByteOffset above int.MaxValue throws OverflowException here instead of returning
        // null.
        int payloadOffset = checked((int)header.TocByteOffset + tocSize);
        if (header.TocByteOffset < NgspHeader.Size || payloadOffset > data.Length)
        {
            Trace.TraceWarning("Invalid SPZ table of contents.");
            return null;
        }

        var streams = new byte[header.NumStreams][];
        int sourceOffset = payloadOffset;
        using var decompressor = new ZstdSharp.Decompressor();

        for (int i = 0; i < header.NumStreams; i++)
        {
            int tocOffset = checked((int)header.TocByteOffset + (i * StreamTocEntry.Size));
            ulong compressedSize = ReadUInt64(data.AsSpan(tocOffset, 8));
            ulong uncompressedSize = ReadUInt64(data.AsSpan(tocOffset + 8, 8));

            if (uncompressedSize != (ulong)expectedStreams[i])
            {
                Trace.TraceWarning($"SPZ stream {i} has unexpected uncompressed size.");
                return null;
            }

            // The comparison is done in ulong, so a huge compressed size from the file cannot wrap
            // when cast to int.
            if (compressedSize > (ulong)(data.Length - sourceOffset))
            {
                Trace.TraceWarning($"SPZ stream {i} extends past end of file.");
                return null;
            }

            // uncompressedSize has already been matched to an int-sized expected value, so this
            // cast is in range.
            streams[i] = new byte[(int)uncompressedSize];
            Span<byte> source = data.AsSpan(sourceOffset, (int)compressedSize);
            // Decompression must succeed and fill the stream exactly.
            if (!decompressor.TryUnwrap(source, streams[i], out int bytesWritten) || bytesWritten != streams[i].Length)
            {
                Trace.TraceWarning($"SPZ stream {i} ZSTD decompression failed.");
                return null;
            }

            sourceOffset = checked(sourceOffset + (int)compressedSize);
        }

        // The last payload must end exactly at the end of the file; trailing bytes are rejected.
        if (sourceOffset != data.Length)
        {
            Trace.TraceWarning("SPZ compressed data size does not match the table of contents.");
            return null;
        }

        return streams;
    }

    /// <summary>
    /// Little-endian 24-bit two's complement, sign-extended from bit 23. FF FF FF gives −1 and 00
    /// 00 80 gives −8388608.
    /// </summary>
    private static int ReadFixed24(byte[] data, int offset)
    {
        int value = data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16);
        if ((value & 0x00800000) != 0)
        {
            value |= unchecked((int)0xFF000000);
        }

        return value;
    }

    private static float ReadFloat16(byte[] data, int offset)
    {
        // Little-endian IEEE half-precision value.
        return (float)BitConverter.UInt16BitsToHalf((ushort)(data[offset] | (data[offset + 1] << 8)));
    }

    /// <summary>
    /// The top 2 bits give the index of the largest component. The lower 30 bits hold three 10-bit
    /// fields (9-bit magnitude, then a sign bit), read from the low end and assigned from index 3
    /// down, skipping the largest. A mantissa of 511 with sign 0 gives 0.7071.
    /// </summary>
    private static Quaternion UnpackQuaternionSmallestThree(ReadOnlySpan<byte> data)
    {
        uint packed = ReadUInt32(data);
        uint largestIndex = packed >> 30;
        Span<float> components = stackalloc float[4];
        float sumSquares = 0;

        for (int i = 3; i >= 0; i--)
        {
            if (i == largestIndex)
            {
                continue;
            }

            uint mantissa = packed & ((1u << 9) - 1);
            uint sign = (packed >> 9) & 1;
            packed >>= 10;

            float component = Sqrt1Over2 * mantissa / ((1u << 9) - 1);
            if (sign == 1)
            {
                component = -component;
            }

            components[i] = component;
            sumSquares += component * component;
        }

        // The largest component is rebuilt from the unit norm, and the Max guards against rounding
        // pushing 1 − sum below 0.
        components[(int)largestIndex] = MathF.Sqrt(MathF.Max(0f, 1f - sumSquares));
        return new Quaternion(components[0], components[1], components[2], components[3]);
    }

    /// <summary>
    /// Each byte maps linearly onto −1..1 (0 → −1, 255 → +1), and W is rebuilt from the unit norm
    /// as a non-negative value.
    /// </summary>
    private static Quaternion UnpackQuaternionFirstThree(ReadOnlySpan<byte> data)
    {
        float x = (data[0] / 127.5f) - 1.0f;
        float y = (data[1] / 127.5f) - 1.0f;
        float z = (data[2] / 127.5f) - 1.0f;
        float w = MathF.Sqrt(MathF.Max(0f, 1f - ((x * x) + (y * y) + (z * z))));

        return new Quaternion(x, y, z, w);
    }

    /// <summary>
    /// Number of SH coefficients without the DC term, (d + 1)² − 1. Callers reject degrees above 4,
    /// so the default arm is not reached from them.
    /// </summary>
    private static int DimForDegree(byte degree)
    {
        return degree switch
        {
            0 => 0,
            1 => 3,
            2 => 8,
            3 => 15,
            4 => 24,
            _ => 0,
        };
    }

    /// <summary>
    /// Inverse of the byte colour encoding; byte 128 decodes to about 0.013.
    /// </summary>
    private static float DecodeColor(byte value)
    {
        return ((value / 255.0f) - 0.5f) / ColorScale;
    }

    private static float DecodeSH(byte value)
    {
        // Byte 0 gives −1, 128 gives 0 and 255 gives about 0.992.
        return (value - 128.0f) / 128.0f;
    }

    private static byte ToByte(float normalizedValue)
    {
        // Rounds, then clamps, so values outside 0..1 saturate at 0 or 255.
        return (byte)Math.Clamp((int)MathF.Round(normalizedValue * 255.0f), 0, 255);
    }

    private static byte QuantizeSH(float value)
    {
        // Input from DecodeSH lies in [−1, 0.992], so results only span about 96 (for −1) to 159.
        return (byte)Math.Clamp(MathF.Round((value + 4.0f) / 8.0f * 255.0f), 0, 255);
    }

    private static uint ReadUInt32(ReadOnlySpan<byte> data)
    {
        return BinaryPrimitives.ReadUInt32LittleEndian(data);
    }

    private static ulong ReadUInt64(ReadOnlySpan<byte> data)
    {
        return BinaryPrimitives.ReadUInt64LittleEndian(data);
    }

    /// <summary>
    /// Only the entry size is needed; DecompressStreams reads the two u64 fields directly.
    /// </summary>
    private struct StreamTocEntry
    {
        public const int Size = 16;
    }

    /// <summary>
    /// 32-byte version 4 header: three uints at offsets 0, 4 and 8, four bytes at offsets 12–15,
    /// and the table offset at 16. Bytes 20–31 are not read.
    /// </summary>
    private struct NgspHeader
    {
        public const int Size = 32;

        public uint Magic;
        public uint Version;
        public uint NumPoints;
        public byte ShDegree;
        public byte FractionalBits;
        public byte Flags;
        public byte NumStreams;
        public uint TocByteOffset;

        public static NgspHeader Read(ReadOnlySpan<byte> data)
        {
            return new NgspHeader
            {
                Magic = ReadUInt32(data.Slice(0, 4)),
                Version = ReadUInt32(data.Slice(4, 4)),
                NumPoints = ReadUInt32(data.Slice(8, 4)),
                ShDegree = data[12],
                FractionalBits = data[13],
                Flags = data[14],
                NumStreams = data[15],
                TocByteOffset = ReadUInt32(data.Slice(16, 4)),
            };
        }
    }

    /// <summary>
    /// 16-byte header found after gzip inflation. It matches the first 15 bytes of NgspHeader; byte
    /// 15 is not read.
    /// </summary>
    private struct LegacyHeader
    {
        public const int Size = 16;

        public uint Magic;
        public uint Version;
        public uint NumPoints;
        public byte ShDegree;
        public byte FractionalBits;
        public byte Flags;

        public static LegacyHeader Read(ReadOnlySpan<byte> data)
        {
            return new LegacyHeader
            {
                Magic = ReadUInt32(data.Slice(0, 4)),
                Version = ReadUInt32(data.Slice(4, 4)),
                NumPoints = ReadUInt32(data.Slice(8, 4)),
                ShDegree = data[12],
                FractionalBits = data[13],
                Flags = data[14],
            };
        }
    }
}
