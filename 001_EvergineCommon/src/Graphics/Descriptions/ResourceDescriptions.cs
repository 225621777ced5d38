/*
 * Plain value types describe GPU resources before they are created: buffers, textures, samplers,
 * resource layouts, resource sets and shader stages. The buffer, texture, sampler and
 * layout-element descriptions compare field by field. Their == and != operators call Equals, and
 * GetHashCode mixes the same fields that Equals compares, so equal descriptions hash alike and can
 * serve as dictionary or cache keys. ResourceLayoutDescription compares its element array item by
 * item and in order, and its constructor derives DynamicConstantBufferCount from those elements.
 * The layout, set and shader descriptions keep the caller's arrays by reference rather than
 * copying them.
 */
using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// The parameters of a buffer.
    /// </summary>
    public struct BufferDescription : IEquatable<BufferDescription>
    {
        public uint SizeInBytes;
        public BufferFlags Flags;
        public ResourceCpuAccess CpuAccess;
        public ResourceUsage Usage;

        /// <summary>
        /// The size of one element of a structured buffer (0 otherwise).
        /// </summary>
        public int StructureByteStride;

        /// <summary>
        /// Usage defaults to Default, CPU access to None and the stride to 0. So
        /// BufferDescription(256, flags) describes a 256-byte buffer with no CPU access that is not
        /// structured.
        /// </summary>
        public BufferDescription(uint size, BufferFlags bufferFlags, ResourceUsage resourceUsage = ResourceUsage.Default, ResourceCpuAccess cpuAccess = ResourceCpuAccess.None, int structureByteStride = 0)
        {
            this.SizeInBytes = size;
            this.Flags = bufferFlags;
            this.Usage = resourceUsage;
            this.CpuAccess = cpuAccess;
            this.StructureByteStride = structureByteStride;
        }

        /// <summary>
        /// Two descriptions are equal only when all five fields match, and GetHashCode mixes those
        /// same five fields.
        /// </summary>
        public bool Equals(BufferDescription other)
        {
            return this.SizeInBytes == other.SizeInBytes && this.Flags == other.Flags && this.CpuAccess == other.CpuAccess && this.Usage == other.Usage && this.StructureByteStride == other.StructureByteStride;
        }

        /// <summary>
        /// Null and boxed values of any other type are never equal.
        /// </summary>
        public override bool Equals(object obj) => obj is BufferDescription other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.SizeInBytes, this.Flags, this.CpuAccess, this.Usage, this.StructureByteStride);

        /// <summary>
        /// Both operators delegate to Equals, so == and Equals cannot disagree.
        /// </summary>
        public static bool operator ==(BufferDescription a, BufferDescription b) => a.Equals(b);

        public static bool operator !=(BufferDescription a, BufferDescription b) => !a.Equals(b);
    }

    /// <summary>
    /// The parameters of a texture.
    /// </summary>
    public struct TextureDescription : IEquatable<TextureDescription>
    {
        public TextureType Type;
        public PixelFormat Format;
        public uint Width;
        public uint Height;
        public uint Depth;
        public uint ArraySize;
        public uint MipLevels;
        public TextureFlags Flags;
        public ResourceUsage Usage;
        public ResourceCpuAccess CpuAccess;
        public TextureSampleCount SampleCount;

        /// <summary>
        /// Gets the faces of each array slice: six for cube textures, one otherwise.
        /// </summary>
        public uint Faces => this.Type == TextureType.TextureCube || this.Type == TextureType.TextureCubeArray ? 6u : 1u;

        /// <summary>
        /// Describes a 1D texture (one row) sampled by shaders.
        /// </summary>
        public static TextureDescription CreateTexture1DDescription(uint width, PixelFormat format, uint mipLevels = 1, uint arraySize = 1, TextureFlags flags = TextureFlags.ShaderResource, ResourceUsage usage = ResourceUsage.Default, ResourceCpuAccess cpuAccess = ResourceCpuAccess.None)
        {
            // Type is chosen from arraySize: 1 gives Texture1D and 4 gives Texture1DArray. An
            // arraySize of 0 also gives Texture1D, because only values above 1 pick the array
            // type, while ArraySize keeps the 0. Height and Depth are fixed at 1 and SampleCount
            // at None.
            return new TextureDescription
            {
                Type = arraySize > 1 ? TextureType.Texture1DArray : TextureType.Texture1D,
                Format = format,
                Width = width,
                Height = 1,
                Depth = 1,
                ArraySize = arraySize,
                MipLevels = mipLevels,
                Flags = flags,
                Usage = usage,
                CpuAccess = cpuAccess,
                SampleCount = TextureSampleCount.None,
            };
        }

        /// <summary>
        /// All eleven fields must match, so two textures that differ only in MipLevels or Flags are
        /// different descriptions.
        /// </summary>
        public bool Equals(TextureDescription other)
        {
            return this.Type == other.Type && this.Format == other.Format && this.Width == other.Width && this.Height == other.Height
                && this.Depth == other.Depth && this.ArraySize == other.ArraySize && this.MipLevels == other.MipLevels && this.Flags == other.Flags
                && this.Usage == other.Usage && this.CpuAccess == other.CpuAccess && this.SampleCount == other.SampleCount;
        }

        public override bool Equals(object obj) => obj is TextureDescription other && this.Equals(other);

        /// <summary>
        /// The incremental HashCode is used because HashCode.Combine takes at most eight values and
        /// this struct has eleven. Adding exactly the fields Equals compares keeps equal
        /// descriptions hashing alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(this.Type);
            hash.Add(this.Format);
            hash.Add(this.Width);
            hash.Add(this.Height);
            hash.Add(this.Depth);
            hash.Add(this.ArraySize);
            hash.Add(this.MipLevels);
            hash.Add(this.Flags);
            hash.Add(this.Usage);
            hash.Add(this.CpuAccess);
            hash.Add(this.SampleCount);
            return hash.ToHashCode();
        }

        public static bool operator ==(TextureDescription a, TextureDescription b) => a.Equals(b);

        public static bool operator !=(TextureDescription a, TextureDescription b) => !a.Equals(b);
    }

    /// <summary>
    /// Texture filtering for minification, magnification and mip selection; the comparison
    /// variants compare against a reference (shadow maps).
    /// </summary>
    public enum TextureFilter : byte
    {
        /// <summary>
        /// Members take the implicit byte values 0 to 17 in this order. Each comparison variant
        /// sits nine places after its plain counterpart: MinMagMipLinear is 7 and
        /// ComparisonMinMagMipLinear is 16. Inserting or reordering members changes every stored
        /// value after the change.
        /// </summary>
        MinMagMipPoint,
        MinMagPointMipLinear,
        MinPointMagLinearMipPoint,
        MinPointMagMipLinear,
        MinLinearMagMipPoint,
        MinLinearMagPointMipLinear,
        MinMagLinearMipPoint,
        MinMagMipLinear,
        Anisotropic,
        /// <summary>
        /// The comparison variants start here, at value 9.
        /// </summary>
        ComparisonMinMagMipPoint,
        ComparisonMinMagPointMipLinear,
        ComparisonMinPointMagLinearMipPoint,
        ComparisonMinPointMagMipLinear,
        ComparisonMinLinearMagMipPoint,
        ComparisonMinLinearMagPointMipLinear,
        ComparisonMinMagLinearMipPoint,
        ComparisonMinMagMipLinear,
        ComparisonAnisotropic,
    }

    /// <summary>
    /// The parameters of a sampler.
    /// </summary>
    public struct SamplerStateDescription : IEquatable<SamplerStateDescription>
    {
        public TextureFilter Filter;
        public TextureAddressMode AddressU;
        public TextureAddressMode AddressV;
        public TextureAddressMode AddressW;
        public float MipLODBias;
        public uint MaxAnisotropy;
        public ComparisonFunction ComparisonFunc;
        public SamplerBorderColor BorderColor;
        /// <summary>
        /// Default sets MinLOD to float.MinValue and MaxLOD to float.MaxValue, leaving the
        /// level-of-detail range effectively unbounded.
        /// </summary>
        public float MinLOD;
        public float MaxLOD;

        /// <summary>
        /// Gets the default sampler: trilinear, wrapping, no comparison.
        /// </summary>
        public static SamplerStateDescription Default => new SamplerStateDescription
        {
            Filter = TextureFilter.MinMagMipLinear,
            AddressU = TextureAddressMode.Wrap,
            AddressV = TextureAddressMode.Wrap,
            AddressW = TextureAddressMode.Wrap,
            MipLODBias = 0,
            MaxAnisotropy = 1,
            ComparisonFunc = ComparisonFunction.Never,
            BorderColor = SamplerBorderColor.TransparentBlack,
            MinLOD = float.MinValue,
            MaxLOD = float.MaxValue,
        };

        /// <summary>
        /// The float fields are compared with ==, so the bias and the LOD limits must match exactly
        /// for two samplers to be equal.
        /// </summary>
        public bool Equals(SamplerStateDescription other)
        {
            return this.Filter == other.Filter && this.AddressU == other.AddressU && this.AddressV == other.AddressV && this.AddressW == other.AddressW
                && this.MipLODBias == other.MipLODBias && this.MaxAnisotropy == other.MaxAnisotropy && this.ComparisonFunc == other.ComparisonFunc
                && this.BorderColor == other.BorderColor && this.MinLOD == other.MinLOD && this.MaxLOD == other.MaxLOD;
        }

        public override bool Equals(object obj) => obj is SamplerStateDescription other && this.Equals(other);

        /// <summary>
        /// Ten fields exceed the eight-value limit of HashCode.Combine, so the incremental form is
        /// used here too.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(this.Filter);
            hash.Add(this.AddressU);
            hash.Add(this.AddressV);
            hash.Add(this.AddressW);
            hash.Add(this.MipLODBias);
            hash.Add(this.MaxAnisotropy);
            hash.Add(this.ComparisonFunc);
            hash.Add(this.BorderColor);
            hash.Add(this.MinLOD);
            hash.Add(this.MaxLOD);
            return hash.ToHashCode();
        }

        public static bool operator ==(SamplerStateDescription a, SamplerStateDescription b) => a.Equals(b);

        public static bool operator !=(SamplerStateDescription a, SamplerStateDescription b) => !a.Equals(b);
    }

    /// <summary>
    /// One binding of a resource layout: its slot, resource type and the stages that see it.
    /// </summary>
    public struct LayoutElementDescription : IEquatable<LayoutElementDescription>
    {
        public uint Slot;
        public ResourceType Type;
        public ShaderStages Stages;

        /// <summary>
        /// For constant buffers: whether the buffer is bound with a dynamic offset.
        /// </summary>
        public bool AllowDynamicOffset;

        /// <summary>
        /// For constant buffers: the bytes visible to the shader (0 means the whole buffer).
        /// </summary>
        public uint Range;

        /// <summary>
        /// Without the optional arguments the element has no dynamic offset and a Range of 0, which
        /// exposes the whole buffer.
        /// </summary>
        public LayoutElementDescription(uint slot, ResourceType type, ShaderStages stages, bool allowDynamicOffset = false, uint range = 0)
        {
            this.Slot = slot;
            this.Type = type;
            this.Stages = stages;
            this.AllowDynamicOffset = allowDynamicOffset;
            this.Range = range;
        }

        /// <summary>
        /// Range and AllowDynamicOffset take part, so the same slot bound with a different range
        /// counts as a different element.
        /// </summary>
        public bool Equals(LayoutElementDescription other)
        {
            return this.Slot == other.Slot && this.Type == other.Type && this.Stages == other.Stages && this.AllowDynamicOffset == other.AllowDynamicOffset && this.Range == other.Range;
        }

        public override bool Equals(object obj) => obj is LayoutElementDescription other && this.Equals(other);

        /// <summary>
        /// Five fields fit within HashCode.Combine, so it is called directly.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.Slot, this.Type, this.Stages, this.AllowDynamicOffset, this.Range);

        public static bool operator ==(LayoutElementDescription a, LayoutElementDescription b) => a.Equals(b);

        public static bool operator !=(LayoutElementDescription a, LayoutElementDescription b) => !a.Equals(b);
    }

    /// <summary>
    /// The bindings of a resource layout.
    /// </summary>
    public struct ResourceLayoutDescription : IEquatable<ResourceLayoutDescription>
    {
        /// <summary>
        /// Element order matters: Equals and GetHashCode both walk the array by index.
        /// </summary>
        public LayoutElementDescription[] Elements;

        /// <summary>
        /// The number of constant buffers bound with a dynamic offset.
        /// </summary>
        public int DynamicConstantBufferCount;

        /// <summary>
        /// The count is computed once, here; later assignments to Elements do not update it. For
        /// the elements [dynamic constant buffer, texture, dynamic constant buffer] it becomes 2.
        /// Passing an explicit null array makes the foreach throw NullReferenceException.
        /// </summary>
        public ResourceLayoutDescription(params LayoutElementDescription[] elements)
        {
            // The caller's array is stored as given, not copied.
            this.Elements = elements;
            this.DynamicConstantBufferCount = 0;
            foreach (var element in elements)
            {
                if (element.AllowDynamicOffset)
                {
                    this.DynamicConstantBufferCount++;
                }
            }
        }

        /// <summary>
        /// Only Elements is compared. DynamicConstantBufferCount is left out because it follows
        /// from the elements when the constructor built them.
        /// </summary>
        public bool Equals(ResourceLayoutDescription other)
        {
            // The same array reference, including both sides null, is equal without looking at the
            // items.
            if (this.Elements == other.Elements)
            {
                return true;
            }

            // A null on only one side, or a length mismatch, ends the comparison early.
            if (this.Elements == null || other.Elements == null || this.Elements.Length != other.Elements.Length)
            {
                return false;
            }

            for (int i = 0; i < this.Elements.Length; i++)
            {
                // The element == operator compares each pair field by field. Thus the same
                // elements in a different order are unequal.
                if (this.Elements[i] != other.Elements[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj) => obj is ResourceLayoutDescription other && this.Equals(other);

        /// <summary>
        /// Each element's own hash is mixed in array order. A null array and an empty one both hash
        /// as an empty sequence, although Equals tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            if (this.Elements != null)
            {
                foreach (var element in this.Elements)
                {
                    hash.Add(element);
                }
            }

            return hash.ToHashCode();
        }
    }

    /// <summary>
    /// The resources of a resource set, one per element of its layout.
    /// </summary>
    public struct ResourceSetDescription
    {
        public ResourceLayout Layout;
        public GraphicsResource[] Resources;

        /// <summary>
        /// The params array is kept by reference, so changing the caller's array afterwards also
        /// changes this description.
        /// </summary>
        public ResourceSetDescription(ResourceLayout layout, params GraphicsResource[] resources)
        {
            this.Layout = layout;
            this.Resources = resources;
        }
    }

    /// <summary>
    /// The byte code of one shader stage and its entry point.
    /// </summary>
    public struct ShaderDescription
    {
        public ShaderStages Stage;
        public string MainFunctionName;
        public byte[] ByteCode;

        /// <summary>
        /// All three values are stored as given, and ByteCode shares the caller's array.
        /// </summary>
        public ShaderDescription(ShaderStages stage, string mainFunctionName, byte[] byteCode)
        {
            this.Stage = stage;
            this.MainFunctionName = mainFunctionName;
            this.ByteCode = byteCode;
        }
    }

    /// <summary>
    /// The index of each non-raytracing shader stage in per-stage tables.
    /// </summary>
    public enum ShaderStageIndex
    {
        /// <summary>
        /// The values run from 0 to 5 without gaps, so they can index a six-entry per-stage array
        /// directly.
        /// </summary>
        Vertex = 0,
        Hull = 1,
        Domain = 2,
        Geometry = 3,
        Pixel = 4,
        Compute = 5,
    }
}
