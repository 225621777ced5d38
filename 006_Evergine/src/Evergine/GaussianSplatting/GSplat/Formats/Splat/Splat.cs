/*
 * Reads a flat binary of fixed 32-byte splat records into a pinned array, hands that memory
 * directly to the sorter and to GetCentersData, and converts each record into half-precision
 * colour and transform texture data. Rotation is packed into four bytes, with quaternion W stored
 * in byte X. FillTextureData decodes it, forces W non-negative and writes only X, Y and Z.
 * LoadData must run before SetupSorterInternal or GetCentersData, because both read the pinned
 * handle, and Dispose frees it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.GaussianSplatting.Sorter;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting.GSplat.Formats.Splat;

/// <summary>
/// Explicit offsets fix a 32-byte record, so file bytes can be copied straight into the array. They
/// match SplatLayout: two Float3 fields, then two 4-byte fields.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 32)]
public struct Splat
{
    [FieldOffset(0)]
    public Vector3 Position;
    [FieldOffset(12)]
    public Vector3 Scale;
    [FieldOffset(24)]
    public Color PackedColor;
    [FieldOffset(28)]
    public Byte4 PackedRotation;

    /// <summary>
    /// Each byte b decodes to (b - 128) / 128, so 0 gives -1, 128 gives 0 and 255 gives about
    /// 0.992; the result need not be unit length.
    /// </summary>
    public void UnpackRotation(out Quaternion rotation)
    {
        rotation.X = (this.PackedRotation.Y - 128) / 128f;
        rotation.Y = (this.PackedRotation.Z - 128) / 128f;
        rotation.Z = (this.PackedRotation.W - 128) / 128f;
        rotation.W = (this.PackedRotation.X - 128) / 128f;
    }

    public void PackRotation(ref Quaternion rotation)
    {
        rotation.Normalize();

        // q and -q are the same rotation, so flipping to W ≥ 0 gives one canonical encoding.
        if (rotation.W < 0)
        {
            rotation = rotation * -1f;
        }

        // Encodes as c * 128 + 128, clamped and truncated. For example, 0.5 gives 192, 1 gives 256
        // and clamps to 255, and -1 gives 0.
        this.PackedRotation.Y = (byte)Math.Clamp((rotation.X * 128) + 128, 0f, 255f);
        this.PackedRotation.Z = (byte)Math.Clamp((rotation.Y * 128) + 128, 0f, 255f);
        this.PackedRotation.W = (byte)Math.Clamp((rotation.Z * 128) + 128, 0f, 255f);
        this.PackedRotation.X = (byte)Math.Clamp((rotation.W * 128) + 128, 0f, 255f);
    }
}

public class SplatScene : GSplatScene
{
    /// <summary>
    /// Describes one Splat record for GetCentersData, with position at offset 0 as the first
    /// element.
    /// </summary>
    private static readonly LayoutDescription SplatLayout = new LayoutDescription()
        .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position))
        .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Normal))
        .Add(new ElementDescription(ElementFormat.UByte4Normalized, ElementSemanticType.Color))
        .Add(new ElementDescription(ElementFormat.UByte4Normalized, ElementSemanticType.Normal));

    public Splat[]? splats;
    /// <summary>
    /// Pinned in LoadData so the address stays fixed while native consumers hold it; released in
    /// Dispose.
    /// </summary>
    private GCHandle splatsGCHandle;

    public override uint SceneSHBands => 0;

    /// <summary>
    /// Only checks that the length is a multiple of 32, so an empty stream also passes; the stream
    /// is left at position 0.
    /// </summary>
    public static unsafe bool IsSplatFile(Stream stream)
    {
        stream.Seek(0, SeekOrigin.Begin);

        var splatSize = Unsafe.SizeOf<Splat>();
        return stream.Length % splatSize == 0;
    }

    public override bool LoadData(Stream stream)
    {
        var splatSize = Unsafe.SizeOf<Splat>();
        // Integer division drops any trailing partial record.
        var numSplats = stream.Length / splatSize;

        this.splats = new Splat[numSplats];
        Span<byte> rawData = MemoryMarshal.AsBytes(this.splats.AsSpan());
        // The array is pinned before the read and stays pinned after it.
        this.splatsGCHandle = GCHandle.Alloc(this.splats, GCHandleType.Pinned);

        // A single Read call must fill the whole array, so a stream returning fewer bytes in one
        // call throws.
        if (stream.Read(rawData) != rawData.Length)
        {
            throw new EndOfStreamException("Could not read the entire stream into the splats array.");
        }

        this.NumSplats = this.splats.Length;

        return true;
    }

    protected override void SetupSorterInternal()
    {
        // The splats are pinned at load and the position is the first field of each record.
        this.splatSorter.Init(
            this.splatsGCHandle.AddrOfPinnedObject(),
            (uint)Unsafe.SizeOf<Splat>(),
            (uint)this.NumSplats,
            (uint)(this.TextureSize.Width * this.TextureSize.Height));
    }

    protected override void FillTextureData(GSplatHelpers.ColorHalf[] colorData, GSplatHelpers.TransformA[] transformAData, GSplatHelpers.TransformB[] transformBData, out BoundingBox aabb)
        => FillTextureData(this.splats!, colorData, transformAData, transformBData, out aabb);

    /// <summary>
    /// Fills the colour and transform texture data of the given splats (also the compressed PLY
    /// scene's, once unpacked).
    /// </summary>
    internal static void FillTextureData(Splat[] splats, GSplatHelpers.ColorHalf[] colorData, GSplatHelpers.TransformA[] transformAData, GSplatHelpers.TransformB[] transformBData, out BoundingBox aabb)
    {
        Quaternion rotation;
        Vector3 scale;

        // Starting at the extremes lets the first position set both corners; with no splats the
        // box stays inverted.
        var min = new Vector3(float.MaxValue);
        var max = new Vector3(float.MinValue);

        // The output arrays must be at least splats.Length long.
        for (int i = 0; i < splats.Length; ++i)
        {
            ref var splat = ref splats[i];

            // Color
            ref var colorTexData = ref colorData[i];
            colorTexData.R = GSplatHelpers.FloatToHalf(splat.PackedColor.R / 255f);
            colorTexData.G = GSplatHelpers.FloatToHalf(splat.PackedColor.G / 255f);
            colorTexData.B = GSplatHelpers.FloatToHalf(splat.PackedColor.B / 255f);
            colorTexData.A = GSplatHelpers.FloatToHalf(splat.PackedColor.A / 255f);

            // Position, rotation, scale
            ref var transformATexData = ref transformAData[i];
            transformATexData.P = splat.Position;
            Vector3.Min(ref min, ref transformATexData.P, out min);
            Vector3.Max(ref max, ref transformATexData.P, out max);

            splat.UnpackRotation(out rotation);
            scale = splat.Scale;

            // Normalizes because the byte decode is not unit length, then flips the sign so W is
            // never negative.
            rotation.Normalize();
            if (rotation.W < 0)
            {
                rotation *= -1;
            }

            // X and Y go into transform A, Z into transform B's W slot, and W itself is not
            // written.
            transformATexData.A = GSplatHelpers.FloatToHalf(rotation.X);
            transformATexData.B = GSplatHelpers.FloatToHalf(rotation.Y);

            ref var transformBTexData = ref transformBData[i];
            transformBTexData.X = GSplatHelpers.FloatToHalf(scale.X);
            transformBTexData.Y = GSplatHelpers.FloatToHalf(scale.Y);
            transformBTexData.Z = GSplatHelpers.FloatToHalf(scale.Z);
            transformBTexData.W = GSplatHelpers.FloatToHalf(rotation.Z);
        }

        aabb = new BoundingBox(min, max);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        this.splats = null;
        if (this.splatsGCHandle.IsAllocated)
        {
            this.splatsGCHandle.Free();
        }
    }

    protected override void FillSHData(UInt4[]? sh12to15Data, UInt4[]? sh8to11Data, UInt4[]? sh4to7Data, UInt4[]? sh1to3Data)
    {
        // SceneSHBands is 0, so this format never has SH data.
        throw new InvalidOperationException(".splat files doesn't have SH support");
    }

    public override bool GetCentersData(out nint centersDataPtr, out uint centersDataSize, out LayoutDescription layoutDescription)
    {
        // When IsValid is false, returns false with zero pointer and size.
        if (!this.IsValid)
        {
            centersDataPtr = 0;
            centersDataSize = 0;
            layoutDescription = null!;

            return false;
        }

        centersDataPtr = this.splatsGCHandle.AddrOfPinnedObject();
        // Size in bytes is 32 times the splat count.
        centersDataSize = (uint)(Unsafe.SizeOf<Splat>() * this.splats!.Length);
        layoutDescription = SplatLayout;

        return true;
    }

    public override Span<Splat> GetSplats()
    {
        // A null array converts to an empty span.
        return this.splats;
    }

    public override Span<byte> GetSHData()
    {
        return Span<byte>.Empty;
    }
}
