/*
 * Loads a SOG scene: a zip archive holding a meta.json and a set of WebP images that together
 * encode Gaussian splats. LoadData parses meta.json, sets NumSplats, and then decodes positions,
 * orientations, scales and base colors plus opacity into per-splat arrays. Each of those steps
 * reads one splat per pixel, in row-major order, through SogPixelReader. Higher-band SH data is
 * decoded lazily on the first FillSHData or GetSHData call, so the archive stays open until then.
 * The decoded arrays later feed the GPU texture fill, the sorter (via a pinned centers buffer) and
 * the plain Splat and SH byte exports.
 */
using Evergine.Common.Graphics;
using Evergine.GaussianSplatting.GSplat.Formats.Splat;
using Evergine.Mathematics;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace Evergine.GaussianSplatting.GSplat.Formats.Sog;

/// <summary>
/// meta.json block for positions: Mins and Maxs give three per-axis bounds, and Files names two
/// images holding the low byte (Files[0]) and high byte (Files[1]) of each 16-bit coordinate.
/// </summary>
public class SogMeans()
{
    [JsonPropertyName("mins")]
    public List<float> Mins { get; set; }

    [JsonPropertyName("maxs")]
    public List<float> Maxs { get; set; }

    [JsonPropertyName("files")]
    public List<string> Files { get; set; }
}

/// <summary>
/// meta.json block for scales: each channel of the Files[0] image is an index into Codebook, and
/// the entry is a log-space value that is exponentiated on decode.
/// </summary>
public class SogScales()
{
    [JsonPropertyName("codebook")]
    public List<float> Codebook { get; set; }

    [JsonPropertyName("files")]
    public List<string> Files { get; set; }
}

public class SogQuats()
{
    [JsonPropertyName("files")]
    public List<string> Files { get; set; }
}

/// <summary>
/// meta.json block for base color: RGB channels index Codebook and the alpha channel carries
/// opacity directly.
/// </summary>
public class SogSh0()
{
    [JsonPropertyName("codebook")]
    public List<float> Codebook { get; set; }

    [JsonPropertyName("files")]
    public List<string> Files { get; set; }
}

/// <summary>
/// meta.json block for higher SH bands: Count palette entries, each with ((Bands+1)^2 - 1)
/// coefficients; Files[0] holds the palette and Files[1] holds the per-splat palette indexes.
/// </summary>
public class SogShN()
{
    [JsonPropertyName("count")]
    public int Count { get; set; }

    [JsonPropertyName("bands")]
    public int Bands { get; set; }

    [JsonPropertyName("codebook")]
    public List<float> Codebook { get; set; }

    [JsonPropertyName("files")]
    public List<string> Files { get; set; }
}

public class SogScene() : GSplatScene
{
    /// <summary>
    /// Reports 0 when nothing is loaded or meta.json has no shN block.
    /// </summary>
    public override uint SceneSHBands => (uint)(this.meta?.ShN?.Bands ?? 0);

    private static readonly LayoutDescription CentersLayout = new LayoutDescription(VertexStepFunction.PerVertexData)
        .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position));

    private SogMeta? meta;
    private Vector3[] centers;
    private Quaternion[] orientations;
    private Vector3[] scales;
    private Vector3[] colors;
    private float[] opacities;
    /// <summary>
    /// Lazily built 45-byte-per-splat SH export, cached by GetSHData.
    /// </summary>
    private byte[] shData;
    /// <summary>
    /// Per-splat index into shPalette, read from the shN Files[1] image.
    /// </summary>
    private ushort[] shLabels;
    /// <summary>
    /// Packed SH coefficients: entry e, coefficient c sits at e * shNumCoeffs + c, with R, G and B
    /// quantized into bytes 0, 1 and 2.
    /// </summary>
    private uint[] shPalette;
    private int shNumCoeffs;
    /// <summary>
    /// Stays open after LoadData only when shN data still has to be decoded; it is disposed as soon
    /// as no more entries are needed.
    /// </summary>
    private ZipArchive? archive;

    /// <summary>
    /// Pins centers so one native pointer can be shared by GetCentersData and SetupSorterInternal;
    /// it is freed in Dispose.
    /// </summary>
    private GCHandle splatCentersGCHandle;

    /// <summary>
    /// Returns true only for a readable zip with a meta.json entry; any exception, such as a
    /// non-zip stream, yields false. The stream is rewound before and after the check, and
    /// leaveOpen keeps it usable by the caller.
    /// </summary>
    public static bool IsSogFile(Stream stream)
    {
        try
        {
            stream.Seek(0, SeekOrigin.Begin);
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true);
            return archive.GetEntry("meta.json") != null;
        }
        catch
        {
            return false;
        }
        finally
        {
            stream.Seek(0, SeekOrigin.Begin);
        }
    }

    public override bool LoadData(Stream stream)
    {
        // leaveOpen is false, so the archive owns the stream from here and DisposeArchive closes
        // it.
        this.archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: false);

        var metaEntry = this.archive.GetEntry("meta.json");
        if (metaEntry == null)
        {
            return false;
        }

        using (var metaStream = metaEntry.Open())
        {
            this.meta = System.Text.Json.JsonSerializer.Deserialize<SogMeta>(metaStream);
            if (this.meta == null)
            {
                return false;
            }
        }

        // NumSplats has to be set before decoding, because every Decompress step sizes its arrays
        // and checks image capacity against it.
        this.NumSplats = this.meta.Count;

        this.DecompressPositionData();
        this.DecompressOrientationData();
        this.DecompressScaleData();
        this.DecompressColorData();

        // Without shN no more entries will be read, so the archive can be released now; otherwise
        // EnsureSHLookupData releases it later.
        if (this.meta.ShN == null)
        {
            this.DisposeArchive();
        }

        return true;
    }

    /// <summary>
    /// Copies the entry into a MemoryStream because zip entry streams can't seek, then decodes it;
    /// a missing or undecodable entry throws InvalidDataException. The caller owns and disposes the
    /// returned bitmap.
    /// </summary>
    private SKBitmap ReadWebP(string fileName)
    {
        var entry = this.archive!.GetEntry(fileName)
                       ?? throw new InvalidDataException($"Missing SOG WebP entry '{fileName}'.");

        using var entryStream = entry.Open();
        using var bufferedStream = new MemoryStream();
        entryStream.CopyTo(bufferedStream);
        bufferedStream.Seek(0, SeekOrigin.Begin);
        return SKBitmap.Decode(bufferedStream)
            ?? throw new InvalidDataException($"Invalid SOG WebP entry '{fileName}'.");
    }

    /// <summary>
    /// Inverse of a signed log mapping: sign(x) * (e^|x| - 1). For example, x = 1 gives about
    /// 1.718, x = -1 gives about -1.718, and 0 stays 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    static float Unlog(float x) => MathF.Sign(x) * (MathF.Exp(MathF.Abs(x)) - 1f);

    /// <summary>
    /// Rebuilds each 16-bit coordinate from two images, maps it linearly into [min, max], then
    /// applies Unlog. For example, lower.Red = 0x34 and upper.Red = 0x12 give 0x1234 = 4660, and
    /// 4660 / 65535 ≈ 0.0711 of the X range above mins.X.
    /// </summary>
    private void DecompressPositionData()
    {
        using var meansL = this.ReadWebP(this.meta!.Means.Files[0]);
        using var meansU = this.ReadWebP(this.meta.Means.Files[1]);
        // Both images must have at least NumSplats pixels, because GetPixel(i) is read for every
        // splat.
        ValidateBitmapPixelCapacity(this.meta.Means.Files[0], meansL);
        ValidateBitmapPixelCapacity(this.meta.Means.Files[1], meansU);

        var meansLPixels = new SogPixelReader(meansL);
        var meansUPixels = new SogPixelReader(meansU);
        this.centers = new Vector3[this.NumSplats];
        var mins = new Vector3(this.meta.Means.Mins[0], this.meta.Means.Mins[1], this.meta.Means.Mins[2]);
        var range = new Vector3(this.meta.Means.Maxs[0], this.meta.Means.Maxs[1], this.meta.Means.Maxs[2]) - mins;

        for (int i = 0; i < this.NumSplats; i++)
        {
            var lower = meansLPixels.GetPixel(i);
            var upper = meansUPixels.GetPixel(i);
            uint ix = lower.Red | ((uint)upper.Red << 8);
            uint iy = lower.Green | ((uint)upper.Green << 8);
            int iz = lower.Blue | (upper.Blue << 8);

            float x = ix / 65535f * range.X + mins.X;
            float y = iy / 65535f * range.Y + mins.Y;
            float z = iz / 65535f * range.Z + mins.Z;

            this.centers[i] = new Vector3(Unlog(x), Unlog(y), Unlog(z));
        }
    }

    /// <summary>
    /// Each pixel stores three components mapped from bytes to [-1/√2, 1/√2], plus a mode in alpha
    /// (252 to 255). The fourth component d is rebuilt as sqrt(1 - a² - b² - c²), clamped at 0
    /// against rounding, and mode decides which slot receives it.
    /// </summary>
    private void DecompressOrientationData()
    {
        using var quatsData = this.ReadWebP(this.meta!.Quats.Files[0]);
        ValidateBitmapPixelCapacity(this.meta.Quats.Files[0], quatsData);

        var quatsPixels = new SogPixelReader(quatsData);
        this.orientations = new Quaternion[this.NumSplats];

        float quatNorm = 1.0f / MathF.Sqrt(2);
        for (int i = 0; i < this.NumSplats; i++)
        {
            var quat = quatsPixels.GetPixel(i);

            // Byte 255 maps to (1 - 0.5) * 2 / √2 ≈ 0.707, and byte 0 maps to about -0.707.
            float a = ((quat.Red / 255.0f) - 0.5f) * 2 * quatNorm;
            float b = ((quat.Green / 255.0f) - 0.5f) * 2 * quatNorm;
            float c = ((quat.Blue / 255.0f) - 0.5f) * 2 * quatNorm;
            // For example, alpha 253 gives mode 1: d goes into X and a into W. An alpha below 252
            // gives a negative mode and falls to the default throw.
            int mode = quat.Alpha - 252;

            float m = a * a + b * b + c * c;
            float d = MathF.Sqrt(MathF.Max(0, 1 - m));

            ref var quaternion = ref this.orientations[i];

            switch (mode)
            {
                case 0:
                    quaternion.X = a;
                    quaternion.Y = b;
                    quaternion.Z = c;
                    quaternion.W = d;
                    break;

                case 1:
                    quaternion.X = d;
                    quaternion.Y = b;
                    quaternion.Z = c;
                    quaternion.W = a;
                    break;

                case 2:
                    quaternion.X = b;
                    quaternion.Y = d;
                    quaternion.Z = c;
                    quaternion.W = a;
                    break;

                case 3:
                    quaternion.X = b;
                    quaternion.Y = c;
                    quaternion.Z = d;
                    quaternion.W = a;
                    break;

                default:
                    throw new Exception($"Invalid mode {mode} in orientation data.");
            }
        }
    }

    /// <summary>
    /// Each RGB byte indexes the scale codebook, and the log-space entry is exponentiated; a
    /// codebook value of -2 gives a scale of about 0.135. A byte beyond the codebook length throws
    /// from the list indexer.
    /// </summary>
    private void DecompressScaleData()
    {
        using var scalesData = this.ReadWebP(this.meta!.Scales.Files[0]);
        ValidateBitmapPixelCapacity(this.meta.Scales.Files[0], scalesData);

        var scalesPixels = new SogPixelReader(scalesData);
        var scalesCodebook = this.meta.Scales.Codebook;

        this.scales = new Vector3[this.NumSplats];

        for (int i = 0; i < this.NumSplats; i++)
        {
            var scale = scalesPixels.GetPixel(i);
            float x = MathF.Exp(scalesCodebook[scale.Red]);
            float y = MathF.Exp(scalesCodebook[scale.Green]);
            float z = MathF.Exp(scalesCodebook[scale.Blue]);

            this.scales[i] = new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// Color is codebook value * sh0Band + 0.5 per channel, and opacity is alpha / 255. For
    /// example, a codebook value of 0 gives 0.5, and alpha 128 gives about 0.502.
    /// </summary>
    private void DecompressColorData()
    {
        using var shData = this.ReadWebP(this.meta!.Sh0.Files[0]);
        ValidateBitmapPixelCapacity(this.meta.Sh0.Files[0], shData);

        var shPixels = new SogPixelReader(shData);
        var sh0Codebook = this.meta.Sh0.Codebook;

        this.colors = new Vector3[this.NumSplats];

        var sh0Band = new Vector3(0.2820948f, 0.2820948f, 0.2820948f);
        var scaledOffset = new Vector3(0.5f, 0.5f, 0.5f);

        this.opacities = new float[this.NumSplats];

        for (int i = 0; i < this.NumSplats; i++)
        {
            var sh = shPixels.GetPixel(i);

            float x = sh0Codebook[sh.Red];
            float y = sh0Codebook[sh.Green];
            float z = sh0Codebook[sh.Blue];

            this.colors[i] = new Vector3((x * sh0Band.X) + scaledOffset.X, (y * sh0Band.Y) + scaledOffset.Y, (z * sh0Band.Z) + scaledOffset.Z);
            this.opacities[i] = sh.Alpha / 255.0f;
        }
    }

    /// <summary>
    /// Writes half-float color and opacity, position, rotation and scale into the GPU arrays, which
    /// must hold at least NumSplats entries. It also accumulates the bounding box of all centers;
    /// with zero splats the box stays at the float.MaxValue/MinValue seeds.
    /// </summary>
    protected override void FillTextureData(GSplatHelpers.ColorHalf[] colorData, GSplatHelpers.TransformA[] transformAData, GSplatHelpers.TransformB[] transformBData, out BoundingBox aabb)
    {
        var min = new Vector3(float.MaxValue);
        var max = new Vector3(float.MinValue);

        for (int i = 0; i < this.NumSplats; i++)
        {
            ref var colorHalf = ref colorData[i];
            ref var transformA = ref transformAData[i];
            ref var transformB = ref transformBData[i];

            ref var color = ref this.colors[i];
            colorHalf.R = GSplatHelpers.FloatToHalf(color.X);
            colorHalf.G = GSplatHelpers.FloatToHalf(color.Y);
            colorHalf.B = GSplatHelpers.FloatToHalf(color.Z);
            colorHalf.A = GSplatHelpers.FloatToHalf(this.opacities[i]);

            transformA.P = this.centers[i];
            Vector3.Min(ref min, ref transformA.P, out min);
            Vector3.Max(ref max, ref transformA.P, out max);

            var rotation = this.orientations[i];
            rotation.Normalize();
            // Only X, Y and Z of the rotation are stored. Since q and -q are the same rotation,
            // flipping to W >= 0 fixes the sign of the dropped component.
            if (rotation.W < 0)
            {
                rotation *= -1;
            }

            var scale = this.scales[i];

            transformA.A = GSplatHelpers.FloatToHalf(rotation.X);
            transformA.B = GSplatHelpers.FloatToHalf(rotation.Y);

            transformB.X = GSplatHelpers.FloatToHalf(scale.X);
            transformB.Y = GSplatHelpers.FloatToHalf(scale.Y);
            transformB.Z = GSplatHelpers.FloatToHalf(scale.Z);
            transformB.W = GSplatHelpers.FloatToHalf(rotation.Z);
        }

        aabb = new BoundingBox(min, max);
    }

    /// <summary>
    /// Maps [-4, 4] linearly onto a byte and clamps anything outside. -4 gives 0, 4 gives 255, and
    /// 0 gives round(127.5) = 128 (round-half-even).
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static byte QuantizeSH(float value)
    {
        return (byte)Math.Clamp(MathF.Round((value + 4) * 255f / 8f), 0, 255);
    }

    /// <summary>
    /// Builds shPalette and shLabels once; later calls return at once. Files[0] (read into the
    /// local shLabels) supplies the palette pixels, and Files[1] (read into shCentroids) supplies
    /// one 16-bit palette index per splat. Only Files[1] is capacity-checked against NumSplats,
    /// because the palette image is bounds-checked per pixel below.
    /// </summary>
    private void EnsureSHLookupData()
    {
        if (this.shPalette != null || this.meta.ShN == null)
        {
            return;
        }

        using var shLabels = this.ReadWebP(this.meta.ShN.Files[0]);
        using var shCentroids = this.ReadWebP(this.meta.ShN.Files[1]);
        ValidateBitmapPixelCapacity(this.meta.ShN.Files[1], shCentroids);

        var codebook = this.meta.ShN.Codebook;
        var bands = this.meta.ShN.Bands;
        // Coefficients excluding band 0: bands 1 gives 3, bands 2 gives 8, and bands 3 gives 15.
        var numCoefficients = (((bands + 1) * (bands + 1)) - 1);
        var codebookCount = this.meta.ShN.Count;
        // Precomputes the quantized byte for each codebook value, so each palette channel byte
        // becomes a table lookup.
        var quantizationTable = new byte[codebook.Count];
        for (var index = 0; index < codebook.Count; index++)
        {
            quantizationTable[index] = QuantizeSH(codebook[index]);
        }

        // checked() makes an overflowing palette size throw instead of wrapping.
        var palette = new uint[checked(codebookCount * numCoefficients)];
        this.shNumCoeffs = numCoefficients;
        var width = shLabels.Width;
        var labelsPixelCount = (long)width * shLabels.Height;
        var shLabelsPixels = new SogPixelReader(shLabels);
        var shCentroidsPixels = new SogPixelReader(shCentroids);

        // Palette entries are laid out 64 per image row, each taking numCoefficients consecutive
        // pixels. With 15 coefficients, entry 130 starts at column (130 % 64) * 15 = 30 of row 130
        // / 64 = 2.
        for (var entry = 0; entry < codebookCount; entry++)
        {
            var offsetX = (long)(entry % 64) * numCoefficients;
            var offsetY = (long)(entry / 64) * width;
            for (var coefficient = 0; coefficient < numCoefficients; coefficient++)
            {
                var pixelIndex = offsetY + offsetX + coefficient;
                if (pixelIndex >= labelsPixelCount)
                {
                    throw new InvalidDataException($"SOG WebP entry '{this.meta.ShN.Files[0]}' does not contain enough pixels for {codebookCount} SH palette entries.");
                }

                var centroid = shLabelsPixels.GetPixel((int)pixelIndex);
                var packedColor = quantizationTable[centroid.Red] |
                                 ((uint)quantizationTable[centroid.Green] << 8) |
                                 ((uint)quantizationTable[centroid.Blue] << 16);
                palette[(entry * numCoefficients) + coefficient] = packedColor;
            }
        }

        var dataset = new ushort[this.NumSplats];
        for (var splat = 0; splat < this.NumSplats; splat++)
        {
            var label = shCentroidsPixels.GetPixel(splat);
            // Label is Red + Green * 256; for example, Red 10 and Green 2 give index 522, which
            // must be below Count.
            var index = label.Red + (label.Green * 256);
            if (index >= codebookCount)
            {
                throw new InvalidDataException($"SOG SH label {index} is outside the palette size {codebookCount}.");
            }

            dataset[splat] = (ushort)index;
        }

        this.shPalette = palette;
        this.shLabels = dataset;
        // All SH entries are now decoded, so the archive is no longer needed.
        this.DisposeArchive();
    }

    /// <summary>
    /// Copies palette coefficients into the per-splat SH arrays. The first three always go to
    /// sh1to3 Y/Z/W, while the higher groups are filled only when bands allow it and the target
    /// arrays are non-null. sh1to3.X is left untouched.
    /// </summary>
    protected override void FillSHData(UInt4[] sh12to15Data, UInt4[] sh8to11Data, UInt4[] sh4to7Data, UInt4[] sh1to3Data)
    {
        if (this.meta.ShN == null)
        {
            return;
        }

        this.EnsureSHLookupData();

        var bands = this.meta.ShN.Bands;
        var coefficientCount = this.shNumCoeffs;

        for (var splat = 0; splat < this.NumSplats; splat++)
        {
            // Each splat's coefficients start at its label times the coefficient count in the flat
            // palette.
            var offset = this.shLabels[splat] * coefficientCount;

            ref var sh1to3 = ref sh1to3Data[splat];
            sh1to3.Y = this.shPalette[offset + 0];
            sh1to3.Z = this.shPalette[offset + 1];
            sh1to3.W = this.shPalette[offset + 2];

            if (bands >= 2 && sh4to7Data != null)
            {
                ref var sh4to7 = ref sh4to7Data[splat];
                sh4to7.X = this.shPalette[offset + 3];
                sh4to7.Y = this.shPalette[offset + 4];
                sh4to7.Z = this.shPalette[offset + 5];
                sh4to7.W = this.shPalette[offset + 6];
            }

            if (bands == 3 && sh8to11Data != null && sh12to15Data != null)
            {
                ref var sh8to11 = ref sh8to11Data[splat];
                sh8to11.X = this.shPalette[offset + 7];
                sh8to11.Y = this.shPalette[offset + 8];
                sh8to11.Z = this.shPalette[offset + 9];
                sh8to11.W = this.shPalette[offset + 10];

                ref var sh12to15 = ref sh12to15Data[splat];
                sh12to15.X = this.shPalette[offset + 11];
                sh12to15.Y = this.shPalette[offset + 12];
                sh12to15.Z = this.shPalette[offset + 13];
                sh12to15.W = this.shPalette[offset + 14];
            }
        }
    }

    /// <summary>
    /// Pins centers on first use and returns the pinned address, size (length times the marshalled
    /// Vector3 size) and layout. The pointer stays valid until Dispose frees the handle.
    /// </summary>
    public override bool GetCentersData(out IntPtr centersDataPtr, out uint centersDataSize, out LayoutDescription layoutDescription)
    {
        if (!this.splatCentersGCHandle.IsAllocated)
        {
            this.splatCentersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
        }

        centersDataPtr = this.splatCentersGCHandle.AddrOfPinnedObject();
        centersDataSize = (uint)(this.centers.Length * Marshal.SizeOf<Vector3>());
        layoutDescription = CentersLayout;
        return true;
    }

    /// <summary>
    /// Frees the pinned centers handle and closes the archive if it is still open.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (this.splatCentersGCHandle.IsAllocated)
        {
            this.splatCentersGCHandle.Free();
        }

        this.DisposeArchive();
    }

    private void DisposeArchive()
    {
        this.archive?.Dispose();
        this.archive = null;
    }

    /// <summary>
    /// The long product avoids int overflow for large images before comparing with NumSplats.
    /// </summary>
    private void ValidateBitmapPixelCapacity(string fileName, SKBitmap bitmap)
    {
        if ((long)bitmap.Width * bitmap.Height < this.NumSplats)
        {
            throw new InvalidDataException($"SOG WebP entry '{fileName}' does not contain enough pixels for {this.NumSplats} splats.");
        }
    }

    /// <summary>
    /// Allocates a new Splat array on each call. Float color and opacity are scaled to bytes with
    /// rounding and clamping, so 0.5 becomes 128 and values above 1 become 255. It returns empty
    /// when the scene is not valid.
    /// </summary>
    public override Span<GSplat.Formats.Splat.Splat> GetSplats()
    {
        if (!this.IsValid)
        {
            return Span<GSplat.Formats.Splat.Splat>.Empty;
        }

        var splats = new GSplat.Formats.Splat.Splat[this.NumSplats];
        for (int i = 0; i < this.NumSplats; i++)
        {
            ref var splat = ref splats[i];

            splat.Position = this.centers[i];
            splat.Scale = this.scales[i];

            var rotation = this.orientations[i];
            splat.PackRotation(ref rotation);

            var color = this.colors[i];
            var r = (byte)Math.Clamp((int)MathF.Round(color.X * 255f), 0, 255);
            var g = (byte)Math.Clamp((int)MathF.Round(color.Y * 255f), 0, 255);
            var b = (byte)Math.Clamp((int)MathF.Round(color.Z * 255f), 0, 255);
            var a = (byte)Math.Clamp((int)MathF.Round(this.opacities[i] * 255f), 0, 255);
            splat.PackedColor = new Color(r, g, b, a);
        }

        return splats;
    }

    // SH layout: [45 bytes/splat]
    // f_rest_0-14  = R coefficients (15)
    // f_rest_15-29 = G coefficients (15)
    // f_rest_30-44 = B coefficients (15)
    public override Span<byte> GetSHData()
    {
        // Empty when the scene is not valid or has no shN block; otherwise the result is built
        // once and cached in shData.
        if (!this.IsValid || this.meta.ShN == null)
        {
            return Span<byte>.Empty;
        }

        this.EnsureSHLookupData();

        if (this.shData == null)
        {
            // Channels are stored as planes of 15 bytes: for splat 2, R starts at byte 90, G at
            // 105 and B at 120. With fewer than 15 coefficients, the remaining bytes stay 0.
            var totalBytes = checked(this.NumSplats * 45);
            this.shData = new byte[totalBytes];

            for (int i = 0; i < this.NumSplats; i++)
            {
                var offset = this.shLabels[i] * this.shNumCoeffs;
                var splatOffset = i * 45;

                for (int sh = 0; sh < this.shNumCoeffs; sh++)
                {
                    var color = this.shPalette[offset + sh];
                    this.shData[splatOffset + sh] = (byte)(color & 0xFF);
                    this.shData[splatOffset + 15 + sh] = (byte)((color >> 8) & 0xFF);
                    this.shData[splatOffset + 30 + sh] = (byte)((color >> 16) & 0xFF);
                }
            }
        }

        return this.shData;
    }

    /// <summary>
    /// Hands the sorter the same pinned centers pointer as GetCentersData, with the Vector3 stride,
    /// the splat count and the texture capacity.
    /// </summary>
    protected override void SetupSorterInternal()
    {
        if (!this.splatCentersGCHandle.IsAllocated)
        {
            this.splatCentersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
        }

        this.splatSorter.Init(this.splatCentersGCHandle.AddrOfPinnedObject(), (uint)Marshal.SizeOf<Vector3>(), (uint)this.centers.Length, (uint)(TextureSize.Width * TextureSize.Height));
    }

    private readonly struct SogPixel
    {
        public readonly byte Red;
        public readonly byte Green;
        public readonly byte Blue;
        public readonly byte Alpha;

        public SogPixel(byte red, byte green, byte blue, byte alpha)
        {
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
            this.Alpha = alpha;
        }
    }

    /// <summary>
    /// Reads pixels by linear splat index. A fast path reads raw memory for 4-byte formats; other
    /// formats, or a null pixel pointer, fall back to SKBitmap.GetPixel. The raw pointer is valid
    /// only while the bitmap is alive and not disposed.
    /// </summary>
    private readonly struct SogPixelReader
    {
        private readonly SKBitmap bitmap;
        private readonly unsafe byte* pixels;
        private readonly int width;
        private readonly int rowBytes;
        private readonly SKColorType colorType;
        private readonly bool unpremultiply;
        private readonly bool useFastPath;

        public unsafe SogPixelReader(SKBitmap bitmap)
        {
            this.bitmap = bitmap;
            this.pixels = (byte*)bitmap.GetPixels().ToPointer();
            this.width = bitmap.Width;
            this.rowBytes = bitmap.RowBytes;
            this.colorType = bitmap.ColorType;
            // Premultiplied images are converted back so channel bytes keep their encoded values
            // rather than being scaled by alpha.
            this.unpremultiply = bitmap.AlphaType == SKAlphaType.Premul;
            this.useFastPath = (nuint)this.pixels != 0u &&
                               (this.colorType == SKColorType.Bgra8888 ||
                                this.colorType == SKColorType.Rgba8888 ||
                                this.colorType == SKColorType.Rgb888x);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe SogPixel GetPixel(int index)
        {
            if (!this.useFastPath)
            {
                return this.GetPixelSlow(index);
            }

            // Converts a linear index to (x, y) by image width, then steps by RowBytes, because
            // rows may be padded. For example, index 1000 at width 256 is row 3, column 232.
            int y = index / this.width;
            int x = index - y * this.width;
            var pixel = this.pixels + y * this.rowBytes + x * 4;

            return this.colorType switch
            {
                SKColorType.Bgra8888 => this.CreatePixel(pixel[2], pixel[1], pixel[0], pixel[3]),
                SKColorType.Rgba8888 => this.CreatePixel(pixel[0], pixel[1], pixel[2], pixel[3]),
                SKColorType.Rgb888x => new SogPixel(pixel[0], pixel[1], pixel[2], 255),
                _ => this.GetPixelSlow(index),
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private SogPixel CreatePixel(byte red, byte green, byte blue, byte alpha)
        {
            // Alpha 0 or 255 needs no conversion, and skipping alpha 0 avoids division by zero.
            if (this.unpremultiply && alpha > 0 && alpha < 255)
            {
                red = Unpremultiply(red, alpha);
                green = Unpremultiply(green, alpha);
                blue = Unpremultiply(blue, alpha);
            }

            return new SogPixel(red, green, blue, alpha);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte Unpremultiply(byte value, byte alpha)
        {
            // Rounded inverse of premultiplication, capped at 255: value 64 with alpha 128 gives
            // (16320 + 64) / 128 = 128.
            return (byte)Math.Min(255, ((value * 255) + (alpha / 2)) / alpha);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private SogPixel GetPixelSlow(int index)
        {
            var y = index / this.width;
            var x = index - y * this.width;
            // SKBitmap.GetPixel returns an SKColor, whose channels are copied as they are.
            var color = this.bitmap.GetPixel(x, y);
            return new SogPixel(color.Red, color.Green, color.Blue, color.Alpha);
        }
    }
}
