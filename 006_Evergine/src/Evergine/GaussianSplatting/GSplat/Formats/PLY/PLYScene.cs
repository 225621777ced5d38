/*
 * Loads Gaussian Splatting point clouds stored as PLY (ascii or binary little-endian) into
 * in-memory splat, center and spherical-harmonic arrays, then writes them into the packed colour,
 * transform and SH buffers the scene base class asks for. LoadData parses the header byte by byte,
 * checks for the required vertex properties, maps property names to column indices once, and then
 * decodes each vertex row through ReadVertex into the shared arrays. The splat and center arrays
 * are pinned after loading so their addresses can be handed to the sorter and to GetCentersData,
 * and Dispose releases those pins. Fill methods and getters assume LoadData has already succeeded.
 */
namespace Evergine.GaussianSplatting.GSplat.Formats.PLY;

using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Splat = Evergine.GaussianSplatting.GSplat.Formats.Splat.Splat;

/// <summary>
/// GSplat scene loader for PLY files produced by Gaussian Splatting trainers.
/// </summary>
public class PLYScene : GSplatScene
{
    /// <summary>
    /// Describes the centers buffer returned by GetCentersData: one Float3 position per vertex,
    /// matching the 12-byte Vector3 stride of the centers array.
    /// </summary>
    private static readonly LayoutDescription CentersLayout =
        new LayoutDescription(VertexStepFunction.PerVertexData)
            .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position));

    private static readonly LayoutDescription SplatLayout =
        new LayoutDescription(VertexStepFunction.PerVertexData)
            .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position))
            .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.TexCoord))
            .Add(new ElementDescription(ElementFormat.UInt, ElementSemanticType.Color))
            .Add(new ElementDescription(ElementFormat.UInt, ElementSemanticType.TexCoord));

    /// <summary>
    /// Turns an f_dc value into a colour channel together with the +0.5 offset in ReadVertex; for
    /// example f_dc 0 gives 0.5, which ToByte rounds to 128.
    /// </summary>
    private const float SH_C0 = 0.2820948f;

    /// <summary>
    /// One decoded splat per vertex, indexed by row order in the vertex element.
    /// </summary>
    private Splat[] splats;
    /// <summary>
    /// Copy of every splat position in its own contiguous Vector3 array, so the sorter and
    /// GetCentersData can read positions with a fixed 12-byte stride.
    /// </summary>
    private Vector3[] centers;
    /// <summary>
    /// Quantized SH bytes, 45 per splat laid out as 15 red, then 15 green, then 15 blue
    /// coefficients; null when the file has fewer than 3 coefficients per channel.
    /// </summary>
    private byte[] shData;

    /// <summary>
    /// Pins keep the array addresses fixed while native code reads them; they are taken at the end
    /// of LoadData and freed in Dispose.
    /// </summary>
    private GCHandle splatsGCHandle;
    private GCHandle centersGCHandle;

    private uint sceneSHBands;
    /// <summary>
    /// Count of f_rest_ properties divided by 3 (integer division); ReadSHData and
    /// PackSHCoeffIfAvailable use it to bound per-channel coefficient indices.
    /// </summary>
    private int shCoefficientsPerChannel;

    /// <inheritdoc/>
    public override uint SceneSHBands => this.sceneSHBands;

    /// <summary>
    /// Checks if a stream starts with the PLY magic line. The stream is rewound either way.
    /// </summary>
    /// <param name="stream">Stream to check.</param>
    /// <returns>True if the first line is "ply".</returns>
    public static bool IsPLYFile(Stream stream)
    {
        // The stream must be seekable; the finally block rewinds it even if reading throws, so a
        // caller can probe and then load from the same stream.
        try
        {
            stream.Seek(0, SeekOrigin.Begin);
            return ReadAsciiLine(stream) == "ply";
        }
        finally
        {
            stream.Seek(0, SeekOrigin.Begin);
        }
    }

    /// <inheritdoc/>
    public override bool LoadData(Stream stream)
    {
        // The header is read byte by byte, so bodyStart is the exact offset of the first byte
        // after the end_header line.
        PLYHeader header = ReadHeader(stream, out long bodyStart);

        PLYHeader.Element vertexElement = header.GetElement("vertex");
        if (vertexElement == null)
        {
            Trace.TraceWarning("PLY file must contain a vertex element.");
            return false;
        }

        // binary_big_endian and any other format string are refused here rather than misread.
        if (header.Format != "ascii" &&
            header.Format != "binary_little_endian")
        {
            Trace.TraceWarning($"PLY format '{header.Format}' is not supported. Supported formats: ascii, binary_little_endian.");
            return false;
        }

        if (!IsSupportedGaussianSplatHeader(header, vertexElement))
        {
            Trace.TraceWarning("PLY file does not contain the required Gaussian Splatting properties.");
            return false;
        }

        // Every vertex property takes at least one byte in both the ascii and the binary body.
        long bodyLength = stream.Length - bodyStart;
        // The product is widened to long so a huge declared count cannot overflow before the
        // comparison; for example 1,000,000 vertices with 17 properties need at least 17,000,000
        // body bytes.
        if ((long)vertexElement.Count * vertexElement.Properties.Count > bodyLength)
        {
            throw new InvalidDataException("PLY vertex count exceeds the size of the file body.");
        }

        // This must run before BuildVertexPropertyMap and before reading rows, because both the SH
        // index table and ReadSHData depend on the per-channel count.
        this.shCoefficientsPerChannel = GetSHCoefficientsPerChannel(vertexElement);
        this.sceneSHBands = GetSHBands(this.shCoefficientsPerChannel);

        this.splats = new Splat[vertexElement.Count];
        this.centers = new Vector3[vertexElement.Count];
        // checked makes a vertex count whose 45-byte SH block exceeds int range throw
        // OverflowException instead of allocating a wrapped size; for example 50,000,000 × 45 =
        // 2.25 billion.
        this.shData = this.sceneSHBands > 0
            ? new byte[checked(vertexElement.Count * 45)]
            : null;

        VertexPropertyMap propertyMap = BuildVertexPropertyMap(vertexElement, this.shCoefficientsPerChannel);

        // The header reader may have left the position anywhere; rows are decoded from bodyStart.
        stream.Seek(bodyStart, SeekOrigin.Begin);
        if (header.Format == "ascii")
        {
            ReadAsciiData(stream, header, vertexElement, propertyMap);
        }
        else
        {
            ReadBinaryLittleEndianData(stream, header, vertexElement, propertyMap);
        }

        this.NumSplats = this.splats.Length;
        // Pinning happens only after all rows are decoded, so a parse exception leaves no handles
        // allocated.
        this.splatsGCHandle = GCHandle.Alloc(this.splats, GCHandleType.Pinned);
        this.centersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);

        return true;
    }

    /// <inheritdoc/>
    protected override void SetupSorterInternal()
    {
        // Hands the sorter the pinned centers pointer, a 12-byte stride, the splat count and the
        // texture capacity (width × height).
        this.splatSorter.Init(
            this.centersGCHandle.AddrOfPinnedObject(),
            (uint)Marshal.SizeOf<Vector3>(),
            (uint)this.centers.Length,
            (uint)(this.TextureSize.Width * this.TextureSize.Height));
    }

    /// <inheritdoc/>
    protected override void FillTextureData(
        GSplatHelpers.ColorHalf[] colorData,
        GSplatHelpers.TransformA[] transformAData,
        GSplatHelpers.TransformB[] transformBData,
        out BoundingBox aabb)
    {
        // Starting at the float extremes makes the first splat set both corners; with zero splats
        // the box is left inverted, min at MaxValue and max at MinValue.
        Vector3 min = new Vector3(float.MaxValue);
        Vector3 max = new Vector3(float.MinValue);

        for (int i = 0; i < this.NumSplats; i++)
        {
            ref Splat splat = ref this.splats[i];
            ref GSplatHelpers.ColorHalf c = ref colorData[i];
            ref GSplatHelpers.TransformA a = ref transformAData[i];
            ref GSplatHelpers.TransformB b = ref transformBData[i];

            // PackedColor holds 0–255 bytes, so dividing by 255 gives 0–1 values before half-float
            // conversion; 128 becomes about 0.502.
            c.R = GSplatHelpers.FloatToHalf(splat.PackedColor.R / 255f);
            c.G = GSplatHelpers.FloatToHalf(splat.PackedColor.G / 255f);
            c.B = GSplatHelpers.FloatToHalf(splat.PackedColor.B / 255f);
            c.A = GSplatHelpers.FloatToHalf(splat.PackedColor.A / 255f);

            a.P = splat.Position;
            Vector3.Min(ref min, ref a.P, out min);
            Vector3.Max(ref max, ref a.P, out max);

            // The packed rotation is decoded, renormalized, and flipped to W ≥ 0; q and -q
            // describe the same rotation, and with unit length and non-negative W the stored X, Y
            // and Z determine W as the non-negative root.
            splat.UnpackRotation(out Quaternion rotation);
            rotation.Normalize();
            if (rotation.W < 0)
            {
                rotation *= -1;
            }

            Vector3 scale = splat.Scale;

            // Rotation X and Y travel with the position in TransformA, while rotation Z shares
            // TransformB with the three scale values.
            a.A = GSplatHelpers.FloatToHalf(rotation.X);
            a.B = GSplatHelpers.FloatToHalf(rotation.Y);

            b.X = GSplatHelpers.FloatToHalf(scale.X);
            b.Y = GSplatHelpers.FloatToHalf(scale.Y);
            b.Z = GSplatHelpers.FloatToHalf(scale.Z);
            b.W = GSplatHelpers.FloatToHalf(rotation.Z);
        }

        aabb = new BoundingBox(min, max);
    }

    /// <inheritdoc/>
    protected override void FillSHData(
        UInt4[] sh12to15Data,
        UInt4[] sh8to11Data,
        UInt4[] sh4to7Data,
        UInt4[] sh1to3Data)
    {
        // Without SH data there is nothing to pack, and the destination arrays are left as the
        // caller gave them.
        if (this.shData == null)
        {
            return;
        }

        for (int i = 0; i < this.NumSplats; i++)
        {
            // Each splat owns a 45-byte block in shData, so splat 2 starts at byte 90.
            int srcBase = i * 45;

            ref UInt4 sh1to3 = ref sh1to3Data[i];
            // The first three coefficients go to Y, Z and W of the sh1to3 entry; each packs red,
            // green and blue bytes of one coefficient into one uint.
            sh1to3.Y = this.PackSHCoeffIfAvailable(srcBase, 0);
            sh1to3.Z = this.PackSHCoeffIfAvailable(srcBase, 1);
            sh1to3.W = this.PackSHCoeffIfAvailable(srcBase, 2);

            // The higher-band arrays may be null when the scene's band count does not need them;
            // coefficients beyond shCoefficientsPerChannel are written as 0.
            if (sh4to7Data != null)
            {
                ref UInt4 sh4to7 = ref sh4to7Data[i];
                sh4to7.X = this.PackSHCoeffIfAvailable(srcBase, 3);
                sh4to7.Y = this.PackSHCoeffIfAvailable(srcBase, 4);
                sh4to7.Z = this.PackSHCoeffIfAvailable(srcBase, 5);
                sh4to7.W = this.PackSHCoeffIfAvailable(srcBase, 6);
            }

            if (sh8to11Data != null)
            {
                ref UInt4 sh8to11 = ref sh8to11Data[i];
                sh8to11.X = this.PackSHCoeffIfAvailable(srcBase, 7);
                sh8to11.Y = this.PackSHCoeffIfAvailable(srcBase, 8);
                sh8to11.Z = this.PackSHCoeffIfAvailable(srcBase, 9);
                sh8to11.W = this.PackSHCoeffIfAvailable(srcBase, 10);
            }

            if (sh12to15Data != null)
            {
                ref UInt4 sh12to15 = ref sh12to15Data[i];
                sh12to15.X = this.PackSHCoeffIfAvailable(srcBase, 11);
                sh12to15.Y = this.PackSHCoeffIfAvailable(srcBase, 12);
                sh12to15.Z = this.PackSHCoeffIfAvailable(srcBase, 13);
                sh12to15.W = this.PackSHCoeffIfAvailable(srcBase, 14);
            }
        }
    }

    /// <inheritdoc/>
    public override bool GetCentersData(out nint centersDataPtr, out uint centersDataSize, out LayoutDescription layoutDescription)
    {
        // Outputs are zeroed so callers get a defined result even when the scene has no loaded
        // data.
        if (!this.IsValid)
        {
            centersDataPtr = 0;
            centersDataSize = 0;
            layoutDescription = null;
            return false;
        }

        centersDataPtr = this.centersGCHandle.AddrOfPinnedObject();
        // Size in bytes is 12 per center; 1,000 splats give 12,000 bytes.
        centersDataSize = (uint)(Marshal.SizeOf<Vector3>() * this.centers.Length);
        layoutDescription = PLYScene.CentersLayout;
        return true;
    }

    /// <inheritdoc/>
    public override Span<Splat> GetSplats() => this.splats;

    /// <inheritdoc/>
    public override Span<byte> GetSHData() => this.shData ?? Span<byte>.Empty;

    /// <inheritdoc/>
    protected override void Dispose(bool disposing)
    {
        // The base class is disposed first; arrays are dropped and pins released afterwards.
        base.Dispose(disposing);

        this.splats = null;
        this.centers = null;
        this.shData = null;

        // IsAllocated guards let Dispose run on a scene whose LoadData never reached the pinning
        // step.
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
    /// The reader leaves the stream open and reads every element in header order, one line per row,
    /// so the vertex rows are found even when other elements come first; rows of other elements are
    /// read and discarded.
    /// </summary>
    private void ReadAsciiData(
        Stream stream,
        PLYHeader header,
        PLYHeader.Element vertexElement,
        VertexPropertyMap vertexMap)
    {
        using StreamReader reader = new StreamReader(stream, Encoding.ASCII, false, 65536, true);
        // One buffer is reused for every vertex row; ParseAsciiValues overwrites all declared
        // columns each time.
        double[] rowValues = new double[vertexElement.Properties.Count];

        foreach (PLYHeader.Element element in header.Elements)
        {
            for (int i = 0; i < element.Count; i++)
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    // A file with fewer lines than the header's element counts stops here instead
                    // of leaving splats unfilled.
                    throw new EndOfStreamException("Unexpected end of PLY data.");
                }

                if (element == vertexElement)
                {
                    ParseAsciiValues(line.AsSpan(), rowValues, element.Properties.Count);
                    this.ReadVertex(i, vertexMap, rowValues);
                }
            }
        }
    }

    private void ReadBinaryLittleEndianData(
        Stream stream,
        PLYHeader header,
        PLYHeader.Element vertexElement,
        VertexPropertyMap vertexMap)
    {
        // Elements are read in header order; any list property rejects the whole file because rows
        // would no longer have a fixed byte size.
        foreach (PLYHeader.Element element in header.Elements)
        {
            if (element.Properties.Any(p => p.IsList))
            {
                throw new NotSupportedException("PLY list properties are not supported.");
            }

            // Computes each property's offset inside a row and the row size; a float x, y, z row
            // is 12 bytes with offsets 0, 4 and 8.
            int rowSize = UpdateBinaryLayout(element.Properties);
            if (element != vertexElement)
            {
                // Rows of other elements are skipped by total byte count, widened to long to avoid
                // overflow.
                SkipBytes(stream, (long)element.Count * rowSize);
                continue;
            }

            byte[] row = new byte[rowSize];
            double[] values = new double[element.Properties.Count];

            for (int i = 0; i < element.Count; i++)
            {
                // ReadExactly throws if the body ends before a full row is available.
                stream.ReadExactly(row);
                for (int j = 0; j < element.Properties.Count; j++)
                {
                    // Every column is converted to double regardless of its declared type, so
                    // ReadVertex works from one value array for both body formats.
                    values[j] = ReadBinaryValue(row, element.Properties[j]);
                }

                this.ReadVertex(i, vertexMap, values);
            }
        }
    }

    private void ReadVertex(int splatIndex, VertexPropertyMap vertexMap, ReadOnlySpan<double> values)
    {
        ref Splat splat = ref this.splats[splatIndex];

        // The same position is written into the splat and into the centers array used by the
        // sorter.
        splat.Position = new Vector3((float)values[vertexMap.X], (float)values[vertexMap.Y], (float)values[vertexMap.Z]);
        this.centers[splatIndex] = splat.Position;
        // Scales are stored as logarithms; a value of -2 becomes about 0.135 after Exp.
        splat.Scale = new Vector3(
            MathF.Exp((float)values[vertexMap.Scale0]),
            MathF.Exp((float)values[vertexMap.Scale1]),
            MathF.Exp((float)values[vertexMap.Scale2]));

        // PLY stores rotation as wxyz and the runtime expects xyzw.
        Quaternion rotation = new Quaternion(
            (float)values[vertexMap.Rot1],
            (float)values[vertexMap.Rot2],
            (float)values[vertexMap.Rot3],
            (float)values[vertexMap.Rot0]);
        // A zero-length quaternion becomes identity instead of dividing by zero.
        NormalizeRotation(ref rotation);
        splat.PackRotation(ref rotation);

        byte red;
        byte green;
        byte blue;
        // Opacity is a logit; Sigmoid maps 0 to 0.5, which ToByte rounds to 128.
        byte alpha = ToByte(Sigmoid((float)values[vertexMap.Opacity]));

        // When red, green and blue all exist they take precedence over f_dc; an alpha property
        // then replaces the opacity-derived alpha.
        if (vertexMap.HasRgb)
        {
            // Integer properties are taken as 0–255 values directly, float ones as 0–1 fractions;
            // a uchar 200 stays 200, a float 0.8 becomes 204.
            red = ToByte(values[vertexMap.Red], vertexMap.RedIsInteger);
            green = ToByte(values[vertexMap.Green], vertexMap.GreenIsInteger);
            blue = ToByte(values[vertexMap.Blue], vertexMap.BlueIsInteger);
            if (vertexMap.Alpha >= 0)
            {
                alpha = ToByte(values[vertexMap.Alpha], vertexMap.AlphaIsInteger);
            }
        }
        else
        {
            // Without RGB the colour comes from the f_dc terms; f_dc 1.0 gives 0.2820948 + 0.5 ≈
            // 0.782, which becomes 199.
            red = ToByte((SH_C0 * (float)values[vertexMap.Fdc0]) + 0.5f);
            green = ToByte((SH_C0 * (float)values[vertexMap.Fdc1]) + 0.5f);
            blue = ToByte((SH_C0 * (float)values[vertexMap.Fdc2]) + 0.5f);
        }

        splat.PackedColor = new Color(red, green, blue, alpha);

        this.ReadSHData(splatIndex, vertexMap, values);
    }

    private void ReadSHData(int splatIndex, VertexPropertyMap vertexMap, ReadOnlySpan<double> values)
    {
        if (this.shData == null)
        {
            return;
        }

        // f_rest values are channel-major: the first shCoefficientsPerChannel entries are red, the
        // next block green, then blue.
        int expectedShValues = this.shCoefficientsPerChannel * 3;
        int destBase = splatIndex * 45;

        for (int shValueIndex = 0; shValueIndex < expectedShValues; shValueIndex++)
        {
            int srcIndex = vertexMap.SHIndices[shValueIndex];
            // SH values are written only up to the first missing f_rest_ name; later slots keep
            // their zero bytes.
            if (srcIndex < 0)
            {
                break;
            }

            // With 3 coefficients per channel, index 4 is channel 1 coefficient 1, stored at block
            // offset 15 + 1 = 16.
            int channel = shValueIndex / this.shCoefficientsPerChannel;
            int coefficient = shValueIndex - (channel * this.shCoefficientsPerChannel);
            this.shData[destBase + (channel * 15) + coefficient] = QuantizeSH((float)values[srcIndex]);
        }
    }

    private uint PackSHCoeff(int srcBase, int coefficient)
    {
        // Packs red into bits 0–7, green into 8–15 and blue into 16–23 of one coefficient; the top
        // byte stays zero.
        return (uint)this.shData[srcBase + coefficient]
            | ((uint)this.shData[srcBase + 15 + coefficient] << 8)
            | ((uint)this.shData[srcBase + 30 + coefficient] << 16);
    }

    private uint PackSHCoeffIfAvailable(int srcBase, int coefficient)
    {
        // Coefficients the file does not supply are sent as 0 rather than read from unwritten
        // slots.
        if (coefficient >= this.shCoefficientsPerChannel)
        {
            return 0u;
        }

        return this.PackSHCoeff(srcBase, coefficient);
    }

    private static PLYHeader ReadHeader(Stream stream, out long bodyStart)
    {
        stream.Seek(0, SeekOrigin.Begin);

        PLYHeader header = new PLYHeader();
        PLYHeader.Element currentElement = null;

        while (true)
        {
            // ReadAsciiLine consumes one byte at a time so no bytes past end_header are buffered
            // away from the stream.
            string line = ReadAsciiLine(stream);
            if (line == null)
            {
                throw new InvalidDataException("Invalid PLY file: end_header not found.");
            }

            // Blank and whitespace-only lines are ignored; keywords not listed in the switch are
            // ignored as well.
            if (line.Length == 0)
            {
                continue;
            }

            string[] tokens = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
            {
                continue;
            }

            switch (tokens[0])
            {
                case "ply":
                    break;

                case "format":
                    header.Format = tokens[1];
                    header.Version = tokens[2];
                    break;

                case "comment":
                    // Drops the eight characters of "comment " and keeps the rest of the line as
                    // written.
                    header.Comments.Add(line.Length > 8 ? line.Substring(8) : string.Empty);
                    break;

                case "element":
                    currentElement = new PLYHeader.Element
                    {
                        Name = tokens[1],
                        Count = int.Parse(tokens[2], CultureInfo.InvariantCulture),
                    };
                    // A negative count is refused because it would be used as an array length and
                    // byte count.
                    if (currentElement.Count < 0)
                    {
                        throw new InvalidDataException("Invalid PLY file: element count is negative.");
                    }
                    // Properties that follow attach to this element until the next element line.
                    header.Elements.Add(currentElement);
                    break;

                case "property":
                    if (currentElement == null)
                    {
                        throw new InvalidDataException("Invalid PLY file: property declared before element.");
                    }

                    // List properties record their count type and item type; the binary reader
                    // refuses them and the ascii reader does not parse their values.
                    if (tokens[1] == "list")
                    {
                        currentElement.Properties.Add(new PLYHeader.Property
                        {
                            IsList = true,
                            CountType = tokens[2],
                            Type = tokens[3],
                            Name = tokens[4],
                        });
                    }
                    else
                    {
                        currentElement.Properties.Add(new PLYHeader.Property
                        {
                            Type = tokens[1],
                            Name = tokens[2],
                        });
                    }
                    break;

                case "end_header":
                    // The only exit that returns a header; bodyStart is set here and nowhere else.
                    bodyStart = stream.Position;
                    return header;
            }
        }
    }

    private static string ReadAsciiLine(Stream stream)
    {
        List<byte> bytes = new List<byte>(128);

        while (true)
        {
            int next = stream.ReadByte();
            if (next < 0)
            {
                // At end of stream a partial last line is still returned; null is returned only
                // when no bytes were read.
                return bytes.Count > 0
                    ? Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r')
                    : null;
            }

            if (next == '\n')
            {
                // Trailing carriage returns are trimmed so CRLF files produce the same tokens as
                // LF files.
                return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
            }

            bytes.Add((byte)next);
        }
    }

    private static bool HasProperties(PLYHeader.Element element, params string[] names)
    {
        // Every name must match some property exactly (ordinal), in any order.
        return names.All(name => element.Properties.Any(p => p.Name == name));
    }

    private static bool IsSupportedGaussianSplatHeader(PLYHeader header, PLYHeader.Element vertexElement)
    {
        // Files with a chunk element are refused here; position, scale, rotation and opacity are
        // required, plus either f_dc or RGB colour.
        return vertexElement != null &&
               !header.HasElement("chunk") &&
               HasProperties(
                   vertexElement,
                   "x",
                   "y",
                   "z",
                   "scale_0",
                   "scale_1",
                   "scale_2",
                   "rot_0",
                   "rot_1",
                   "rot_2",
                   "rot_3",
                   "opacity") &&
               (HasProperties(vertexElement, "f_dc_0", "f_dc_1", "f_dc_2") ||
                HasProperties(vertexElement, "red", "green", "blue"));
    }

    /// <summary>
    /// If a name repeats, the last column with that name wins.
    /// </summary>
    private static Dictionary<string, int> BuildPropertyIndex(List<PLYHeader.Property> properties)
    {
        var indices = new Dictionary<string, int>(properties.Count, StringComparer.Ordinal);
        for (int i = 0; i < properties.Count; i++)
        {
            indices[properties[i].Name] = i;
        }

        return indices;
    }

    private static VertexPropertyMap BuildVertexPropertyMap(
        PLYHeader.Element vertexElement,
        int shCoefficientsPerChannel)
    {
        List<PLYHeader.Property> properties = vertexElement.Properties;
        Dictionary<string, int> indices = BuildPropertyIndex(properties);

        int red = -1;
        int green = -1;
        int blue = -1;
        // Short-circuit evaluation may leave later colour indices unset or zeroed by a failed
        // TryGetValue, so the map below uses them only when hasRgb is true.
        bool hasRgb = indices.TryGetValue("red", out red) &&
                      indices.TryGetValue("green", out green) &&
                      indices.TryGetValue("blue", out blue);

        int alpha = indices.TryGetValue("alpha", out int alphaIndex)
            ? alphaIndex
            : -1;

        // f_dc columns are required only when RGB is missing; -1 marks them unused otherwise.
        int fdc0 = hasRgb ? -1 : GetRequiredPropertyIndex(indices, "f_dc_0");
        int fdc1 = hasRgb ? -1 : GetRequiredPropertyIndex(indices, "f_dc_1");
        int fdc2 = hasRgb ? -1 : GetRequiredPropertyIndex(indices, "f_dc_2");

        int shValueCount = shCoefficientsPerChannel * 3;
        int[] shIndices = shValueCount > 0 ? new int[shValueCount] : Array.Empty<int>();
        for (int i = 0; i < shIndices.Length; i++)
        {
            // SH columns are looked up by name f_rest_0 up to f_rest_(3n-1); a missing name is
            // stored as -1, which stops ReadSHData.
            shIndices[i] = indices.TryGetValue("f_rest_" + i.ToString(CultureInfo.InvariantCulture), out int sh)
                ? sh
                : -1;
        }

        return new VertexPropertyMap
        {
            X = GetRequiredPropertyIndex(indices, "x"),
            Y = GetRequiredPropertyIndex(indices, "y"),
            Z = GetRequiredPropertyIndex(indices, "z"),
            Scale0 = GetRequiredPropertyIndex(indices, "scale_0"),
            Scale1 = GetRequiredPropertyIndex(indices, "scale_1"),
            Scale2 = GetRequiredPropertyIndex(indices, "scale_2"),
            Rot0 = GetRequiredPropertyIndex(indices, "rot_0"),
            Rot1 = GetRequiredPropertyIndex(indices, "rot_1"),
            Rot2 = GetRequiredPropertyIndex(indices, "rot_2"),
            Rot3 = GetRequiredPropertyIndex(indices, "rot_3"),
            Opacity = GetRequiredPropertyIndex(indices, "opacity"),
            HasRgb = hasRgb,
            Red = hasRgb ? red : -1,
            Green = hasRgb ? green : -1,
            Blue = hasRgb ? blue : -1,
            Alpha = alpha,
            RedIsInteger = hasRgb && properties[red].IsInteger,
            GreenIsInteger = hasRgb && properties[green].IsInteger,
            BlueIsInteger = hasRgb && properties[blue].IsInteger,
            AlphaIsInteger = alpha >= 0 && properties[alpha].IsInteger,
            Fdc0 = fdc0,
            Fdc1 = fdc1,
            Fdc2 = fdc2,
            SHIndices = shIndices,
        };
    }

    /// <summary>
    /// Throws rather than returning -1, so every non-optional column in the map is a valid index.
    /// </summary>
    private static int GetRequiredPropertyIndex(Dictionary<string, int> indices, string name)
    {
        if (indices.TryGetValue(name, out int index))
        {
            return index;
        }

        throw new InvalidDataException($"PLY vertex element is missing required property '{name}'.");
    }

    /// <summary>
    /// Tokens are split on any whitespace; extra tokens after expectedCount are ignored, and too
    /// few throws.
    /// </summary>
    private static void ParseAsciiValues(ReadOnlySpan<char> line, Span<double> values, int expectedCount)
    {
        int index = 0;

        for (int value = 0; value < expectedCount; value++)
        {
            while (index < line.Length && char.IsWhiteSpace(line[index]))
            {
                index++;
            }

            if (index >= line.Length)
            {
                throw new InvalidDataException("PLY vertex row has fewer properties than declared in the header.");
            }

            int start = index;
            while (index < line.Length && !char.IsWhiteSpace(line[index]))
            {
                index++;
            }

            // Invariant culture keeps "." as the decimal separator regardless of system locale; a
            // non-numeric token throws FormatException.
            values[value] = double.Parse(
                line.Slice(start, index - start),
                NumberStyles.Float,
                CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Stores each property's offset and size on the property itself, where ReadBinaryValue later
    /// reads them.
    /// </summary>
    private static int UpdateBinaryLayout(List<PLYHeader.Property> properties)
    {
        int offset = 0;
        foreach (PLYHeader.Property property in properties)
        {
            property.BinaryOffset = offset;
            property.BinarySize = GetBinaryPropertySize(property.Type);
            offset += property.BinarySize;
        }

        return offset;
    }

    private static int GetBinaryPropertySize(string type)
    {
        // Both the classic PLY type names and their sized aliases are accepted; any other type
        // throws.
        return type switch
        {
            "char" or "int8" or "uchar" or "uint8" => 1,
            "short" or "int16" or "ushort" or "uint16" => 2,
            "int" or "int32" or "uint" or "uint32" or "float" or "float32" => 4,
            "double" or "float64" => 8,
            _ => throw new NotSupportedException($"PLY property type '{type}' is not supported."),
        };
    }

    private static double ReadBinaryValue(ReadOnlySpan<byte> row, PLYHeader.Property property)
    {
        int offset = property.BinaryOffset;

        // Each value is read little-endian at the property's offset and widened to double; float
        // bits are reinterpreted rather than converted as an integer.
        return property.Type switch
        {
            "char" or "int8" => (sbyte)row[offset],
            "uchar" or "uint8" => row[offset],
            "short" or "int16" => BinaryPrimitives.ReadInt16LittleEndian(row.Slice(offset, 2)),
            "ushort" or "uint16" => BinaryPrimitives.ReadUInt16LittleEndian(row.Slice(offset, 2)),
            "int" or "int32" => BinaryPrimitives.ReadInt32LittleEndian(row.Slice(offset, 4)),
            "uint" or "uint32" => BinaryPrimitives.ReadUInt32LittleEndian(row.Slice(offset, 4)),
            "float" or "float32" => BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32LittleEndian(row.Slice(offset, 4))),
            "double" or "float64" => BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64LittleEndian(row.Slice(offset, 8))),
            _ => throw new NotSupportedException($"PLY property type '{property.Type}' is not supported."),
        };
    }

    private static void SkipBytes(Stream stream, long byteCount)
    {
        if (byteCount <= 0)
        {
            return;
        }

        // Seekable streams skip in one move; others are drained in blocks of at most 64 KiB.
        if (stream.CanSeek)
        {
            stream.Seek(byteCount, SeekOrigin.Current);
            return;
        }

        byte[] buffer = new byte[Math.Min(65536, byteCount)];
        while (byteCount > 0)
        {
            int block = (int)Math.Min(buffer.Length, byteCount);
            // ReadExactly throws if the stream ends before all skipped bytes are read.
            stream.ReadExactly(buffer.AsSpan(0, block));
            byteCount -= block;
        }
    }

    private static int GetSHCoefficientsPerChannel(PLYHeader.Element vertexElement)
    {
        // Counts f_rest_ names only; integer division drops a remainder, so 45 properties give 15
        // per channel and 46 also give 15.
        int shValueCount = vertexElement.Properties.Count(p => p.Name.StartsWith("f_rest_", StringComparison.Ordinal));
        return shValueCount / 3;
    }

    private static uint GetSHBands(int coeffsPerChannel)
    {
        // 15 or more per channel gives 3 bands, 8 to 14 gives 2, 3 to 7 gives 1, and fewer gives
        // 0, which disables shData.
        if (coeffsPerChannel >= 15)
        {
            return 3;
        }

        if (coeffsPerChannel >= 8)
        {
            return 2;
        }

        if (coeffsPerChannel >= 3)
        {
            return 1;
        }

        return 0;
    }

    private static float Sigmoid(float value)
    {
        return 1.0f / (1.0f + MathF.Exp(-value));
    }

    private static byte ToByte(float normalizedValue)
    {
        // Values outside 0–1 are clamped; 0.5 × 255 = 127.5 rounds to 128 under MathF.Round's
        // round-half-to-even rule.
        return (byte)Math.Clamp((int)MathF.Round(normalizedValue * 255.0f), 0, 255);
    }

    private static byte ToByte(double value, bool isInteger)
    {
        if (!isInteger)
        {
            return ToByte((float)value);
        }

        return (byte)Math.Clamp((int)Math.Round(value), 0, 255);
    }

    private static byte QuantizeSH(float value)
    {
        // Maps -4 to 0 and 4 to 255, clamping outside that range; 0 gives 127.5, which rounds to
        // 128.
        return (byte)Math.Clamp(MathF.Round((value + 4.0f) * 31.875f), 0.0f, 255.0f);
    }

    private static void NormalizeRotation(ref Quaternion rotation)
    {
        float lenSq = (rotation.X * rotation.X) + (rotation.Y * rotation.Y) + (rotation.Z * rotation.Z) + (rotation.W * rotation.W);
        // Near-zero lengths give identity, since dividing by their square root would produce
        // infinity or NaN.
        if (lenSq <= float.Epsilon)
        {
            rotation = Quaternion.Identity;
            return;
        }

        float invLen = 1.0f / MathF.Sqrt(lenSq);
        rotation.X *= invLen;
        rotation.Y *= invLen;
        rotation.Z *= invLen;
        rotation.W *= invLen;
    }

    /// <summary>
    /// Header model filled by ReadHeader; element and property order follow the file, and that
    /// order defines the column order of body rows.
    /// </summary>
    private class PLYHeader
    {
        public string Format { get; set; }

        public string Version { get; set; }

        public List<PLYHeader.Element> Elements { get; } = new List<PLYHeader.Element>();

        public List<string> Comments { get; } = new List<string>();

        public bool HasElement(string name) => this.Elements.Any(e => e.Name == name);

        public PLYHeader.Element GetElement(string name) => this.Elements.FirstOrDefault(e => e.Name == name);

        public class Element
        {
            public string Name { get; set; }

            public int Count { get; set; }

            public List<PLYHeader.Property> Properties { get; } = new List<PLYHeader.Property>();
        }

        public class Property
        {
            public string Name { get; set; }

            public string Type { get; set; }

            public bool IsList { get; set; }

            public string CountType { get; set; }

            /// <summary>
            /// Set by UpdateBinaryLayout for the binary reader only; ascii parsing leaves it at
            /// zero.
            /// </summary>
            public int BinaryOffset { get; set; }

            public int BinarySize { get; set; }

            /// <summary>
            /// float, float32, double and float64 are not integer, so RGB columns with those types
            /// are treated as 0–1 fractions.
            /// </summary>
            public bool IsInteger => this.Type switch
            {
                "char" or "int8" or "uint" or "uchar" or "uint8" or "short" or "int16" or "int32" or "ushort" or "uint16" or "uint32" or "int" => true,
                _ => false,
            };
        }
    }

    /// <summary>
    /// Column positions in a vertex row for each field ReadVertex needs; -1 marks an absent
    /// optional column.
    /// </summary>
    private sealed class VertexPropertyMap
    {
        public int X;
        public int Y;
        public int Z;
        public int Scale0;
        public int Scale1;
        public int Scale2;
        public int Rot0;
        public int Rot1;
        public int Rot2;
        public int Rot3;
        public int Opacity;
        public bool HasRgb;
        public int Red;
        public int Green;
        public int Blue;
        public int Alpha;
        public bool RedIsInteger;
        public bool GreenIsInteger;
        public bool BlueIsInteger;
        public bool AlphaIsInteger;
        public int Fdc0;
        public int Fdc1;
        public int Fdc2;
        public int[] SHIndices;
    }
}
