using System;
using System.Collections.Generic;
using System.IO;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// The shaders of a pipeline; graphics and compute pipelines derive from it.
    /// </summary>
    public abstract class ShaderStateDescription
    {
    }

    /// <summary>
    /// The shaders of a graphics pipeline, the vertex inputs they read and the names of their bindings.
    /// </summary>
    public class GraphicsShaderStateDescription : ShaderStateDescription, IEquatable<GraphicsShaderStateDescription>
    {
        public Shader VertexShader;
        public Shader HullShader;
        public Shader DomainShader;
        public Shader GeometryShader;
        public Shader PixelShader;
        public InputLayouts ShaderInputLayout;

        /// <summary>
        /// Constant buffer names and slots, for backends that bind by name.
        /// </summary>
        public List<(string name, uint slot)> constantBuffersBindings;

        /// <summary>
        /// Texture names and slots, for backends that bind by name.
        /// </summary>
        public List<(string name, uint slot)> texturesBindings;

        /// <summary>
        /// Constant buffer parameters by "buffer.parameter" name, for backends without constant buffers.
        /// </summary>
        public Dictionary<string, BufferParameterBinding> bufferParametersBinding;

        public bool Equals(GraphicsShaderStateDescription other)
        {
            return other is not null
                && this.VertexShader == other.VertexShader && this.HullShader == other.HullShader && this.DomainShader == other.DomainShader
                && this.GeometryShader == other.GeometryShader && this.PixelShader == other.PixelShader && this.ShaderInputLayout == other.ShaderInputLayout;
        }

        public override bool Equals(object obj) => obj is GraphicsShaderStateDescription other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.VertexShader, this.HullShader, this.DomainShader, this.GeometryShader, this.PixelShader, this.ShaderInputLayout);
    }

    /// <summary>
    /// The shader of a compute pipeline.
    /// </summary>
    public class ComputeShaderStateDescription : ShaderStateDescription, IEquatable<ComputeShaderStateDescription>
    {
        public Shader ComputeShader;

        public bool Equals(ComputeShaderStateDescription other) => other is not null && this.ComputeShader == other.ComputeShader;

        public override bool Equals(object obj) => obj is ComputeShaderStateDescription other && this.Equals(other);

        public override int GetHashCode() => this.ComputeShader?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// The type of a constant buffer parameter.
    /// </summary>
    public enum BufferParameterType : byte
    {
        Unknown,
        Bool,
        Int,
        UInt,
        Float,
        Float2,
        Float3,
        Float4,
        Int2,
        Int3,
        Int4,
        UInt2,
        UInt3,
        UInt4,
        Float3x3,
        Float4x4,
    }

    /// <summary>
    /// Where one parameter of a constant buffer lives.
    /// </summary>
    public class BufferParameterBinding
    {
        public string Name;
        public int CBufferSlot;
        public BufferParameterType ParameterType;
        public int Offset;
        public int ArrayCount;

        /// <summary>
        /// Gets the parameter type of a parameter's .NET type (unknown types give Unknown).
        /// </summary>
        public static BufferParameterType FromType(Type type)
        {
            if (type == typeof(bool)) return BufferParameterType.Bool;
            if (type == typeof(int)) return BufferParameterType.Int;
            if (type == typeof(uint)) return BufferParameterType.UInt;
            if (type == typeof(float)) return BufferParameterType.Float;
            if (type == typeof(Vector2)) return BufferParameterType.Float2;
            if (type == typeof(Vector3)) return BufferParameterType.Float3;
            if (type == typeof(Vector4)) return BufferParameterType.Float4;
            if (type == typeof(UInt2)) return BufferParameterType.UInt2;
            if (type == typeof(UInt3)) return BufferParameterType.UInt3;
            if (type == typeof(UInt4)) return BufferParameterType.UInt4;
            if (type == typeof(Matrix3x3)) return BufferParameterType.Float3x3;
            if (type == typeof(Matrix4x4)) return BufferParameterType.Float4x4;
            return BufferParameterType.Unknown;
        }
    }

    /// <summary>
    /// Everything a graphics pipeline is built from.
    /// </summary>
    public struct GraphicsPipelineDescription : IEquatable<GraphicsPipelineDescription>
    {
        public RenderStateDescription RenderStates;
        public GraphicsShaderStateDescription Shaders;
        public InputLayouts InputLayouts;
        public ResourceLayout[] ResourceLayouts;
        public PrimitiveTopology PrimitiveTopology;
        public OutputDescription Outputs;

        public bool Equals(GraphicsPipelineDescription other)
        {
            return this.RenderStates == other.RenderStates && Equals(this.Shaders, other.Shaders) && this.InputLayouts == other.InputLayouts
                && this.ResourceLayouts == other.ResourceLayouts && this.PrimitiveTopology == other.PrimitiveTopology && this.Outputs.Equals(other.Outputs);
        }

        public override bool Equals(object obj) => obj is GraphicsPipelineDescription other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.RenderStates, this.Shaders, this.InputLayouts, this.ResourceLayouts, this.PrimitiveTopology, this.Outputs);
    }

    /// <summary>
    /// Everything a compute pipeline is built from.
    /// </summary>
    public struct ComputePipelineDescription
    {
        public ComputeShaderStateDescription shaderDescription;
        public ResourceLayout[] ResourceLayouts;
        public uint ThreadGroupSizeX;
        public uint ThreadGroupSizeY;
        public uint ThreadGroupSizeZ;
    }

    /// <summary>
    /// What a render pass draws into and how it clears it.
    /// </summary>
    public struct RenderPassDescription
    {
        public FrameBuffer FrameBuffer;
        public ClearValue ClearValue;

        public RenderPassDescription(FrameBuffer frameBuffer, ClearValue clearValue)
        {
            this.FrameBuffer = frameBuffer;
            this.ClearValue = clearValue;
        }
    }

    /// <summary>
    /// The values a render pass clears its targets to.
    /// </summary>
    public struct ClearValue
    {
        public ClearFlags Flags;
        public float Depth;
        public byte Stencil;
        public Vector4[] ColorValues;

        public ClearValue(ClearFlags flags, float depth, byte stencil, params Vector4[] colorValues)
        {
            this.Flags = flags;
            this.Depth = depth;
            this.Stencil = stencil;
            this.ColorValues = colorValues;
        }

        /// <summary>
        /// Clears the colour targets to the given colour, depth to 1 and stencil to 0.
        /// </summary>
        public ClearValue(ClearFlags flags, Color color)
            : this(flags, 1, 0, color.ToVector4())
        {
        }

        /// <summary>
        /// Gets a clear of every target: black, depth 1, stencil 0.
        /// </summary>
        public static ClearValue Default => new ClearValue(ClearFlags.All, 1, 0, new Vector4(0, 0, 0, 1));

        /// <summary>
        /// Gets a clear that keeps every target's contents.
        /// </summary>
        public static ClearValue None => new ClearValue(ClearFlags.None, 1, 0);
    }

    /// <summary>
    /// A render area in pixels with its depth range.
    /// </summary>
    public struct Viewport
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;
        public float MinDepth;
        public float MaxDepth;

        public Viewport(float x, float y, float width, float height, float minDepth = 0, float maxDepth = 1)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
            this.MinDepth = minDepth;
            this.MaxDepth = maxDepth;
        }
    }

    /// <summary>
    /// How vertices form primitives (Direct3D numbering).
    /// </summary>
    public enum PrimitiveTopology : byte
    {
        Undefined = 0,
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5,
        LineListWithAdjacency = 10,
        LineStripWithAdjacency = 11,
        TriangleListWithAdjacency = 12,
        TriangleStripWithAdjacency = 13,
    }

    public static class PrimitiveTopologyHelpers
    {
        /// <summary>
        /// Gets the number of primitives an element (index or vertex) count draws.
        /// </summary>
        public static int ToPrimitiveCount(this PrimitiveTopology topology, int elementCount)
        {
            switch (topology)
            {
                case PrimitiveTopology.PointList:
                    return elementCount;
                case PrimitiveTopology.LineList:
                    return elementCount / 2;
                case PrimitiveTopology.LineStrip:
                    return Math.Max(0, elementCount - 1);
                case PrimitiveTopology.TriangleList:
                    return elementCount / 3;
                case PrimitiveTopology.TriangleStrip:
                    return Math.Max(0, elementCount - 2);
                case PrimitiveTopology.LineListWithAdjacency:
                    return elementCount / 4;
                case PrimitiveTopology.LineStripWithAdjacency:
                    return Math.Max(0, elementCount - 3);
                case PrimitiveTopology.TriangleListWithAdjacency:
                    return elementCount / 6;
                case PrimitiveTopology.TriangleStripWithAdjacency:
                    return Math.Max(0, (elementCount / 2) - 2);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gets the number of elements (indices or vertices) needed to draw a primitive count.
        /// </summary>
        public static int ToIndexCount(this PrimitiveTopology topology, int primitiveCount)
        {
            switch (topology)
            {
                case PrimitiveTopology.PointList:
                    return primitiveCount;
                case PrimitiveTopology.LineList:
                    return primitiveCount * 2;
                case PrimitiveTopology.LineStrip:
                    return primitiveCount + 1;
                case PrimitiveTopology.TriangleList:
                    return primitiveCount * 3;
                case PrimitiveTopology.TriangleStrip:
                    return primitiveCount + 2;
                case PrimitiveTopology.LineListWithAdjacency:
                    return primitiveCount * 4;
                case PrimitiveTopology.LineStripWithAdjacency:
                    return primitiveCount + 3;
                case PrimitiveTopology.TriangleListWithAdjacency:
                    return primitiveCount * 6;
                case PrimitiveTopology.TriangleStripWithAdjacency:
                    return (primitiveCount + 2) * 2;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Options of a shader compilation.
    /// </summary>
    public class CompilerParameters
    {
        public GraphicsProfile Profile;
        public CompilationMode CompilationMode;

        /// <summary>
        /// Gets new default parameters: profile 11.0, release.
        /// </summary>
        public static CompilerParameters Default => new CompilerParameters
        {
            Profile = GraphicsProfile.Level_11_0,
            CompilationMode = CompilationMode.Release,
        };

        public void Write(BinaryWriter writer)
        {
            writer.Write((byte)this.Profile);
            writer.Write((byte)this.CompilationMode);
        }

        public static CompilerParameters Read(BinaryReader reader)
        {
            return new CompilerParameters
            {
                Profile = (GraphicsProfile)reader.ReadByte(),
                CompilationMode = (CompilationMode)reader.ReadByte(),
            };
        }
    }

    /// <summary>
    /// The result of a shader compilation: the byte code, or the error and its line.
    /// </summary>
    public struct CompilationResult
    {
        public byte[] ByteCode;
        public bool HasErrors;
        public uint ErrorLine;
        public string Message;

        public CompilationResult(byte[] byteCode, bool hasErrors, uint errorLine = 0, string message = null)
        {
            this.ByteCode = byteCode;
            this.HasErrors = hasErrors;
            this.ErrorLine = errorLine;
            this.Message = message;
        }
    }

    /// <summary>
    /// The shader stages of a pipeline in table order (see <see cref="ShaderStageIndex"/>).
    /// </summary>
    public static class ShaderStagesHelpers
    {
        public static readonly ShaderStages[] ShaderStagesArray =
        {
            ShaderStages.Vertex,
            ShaderStages.Hull,
            ShaderStages.Domain,
            ShaderStages.Geometry,
            ShaderStages.Pixel,
            ShaderStages.Compute,
        };

        public static readonly int ShaderStagesCount = ShaderStagesArray.Length;

        /// <summary>
        /// The stages before compute, used by graphics pipelines.
        /// </summary>
        public static readonly int RasterizationShaderStagesCount = ShaderStagesArray.Length - 1;

        /// <summary>
        /// Gets the table index of a single stage, or -1 for other stages.
        /// </summary>
        public static int IndexOf(ShaderStages stage)
        {
            return Array.IndexOf(ShaderStagesArray, stage);
        }
    }

    /// <summary>
    /// Helpers of graphics sizes.
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// Rounds a size up to a multiple of the alignment (a power of two; 16 bytes by default).
        /// </summary>
        public static uint AlignUp(this uint size, uint alignment = 16)
        {
            return (size + alignment - 1) & ~(alignment - 1);
        }

        public static uint AlignUp(int size, uint alignment = 16)
        {
            return AlignUp((uint)size, alignment);
        }
    }

    /// <summary>
    /// Array growth helpers for pooled arrays.
    /// </summary>
    public static class ArrayHelpers
    {
        /// <summary>
        /// Grows the array to at least the given size, keeping its contents.
        /// </summary>
        public static void EnsureCapacity<T>(ref T[] array, int size)
        {
            if (array == null)
            {
                array = new T[size];
            }
            else if (array.Length < size)
            {
                Array.Resize(ref array, size);
            }
        }

        /// <summary>
        /// Grows the array to the next power of two that holds the given size, keeping its contents.
        /// </summary>
        public static void EnsureCapacityPo2<T>(ref T[] array, int size)
        {
            int length = array?.Length ?? 0;
            if (length >= size)
            {
                return;
            }

            int capacity = 1;
            while (capacity < size)
            {
                capacity <<= 1;
            }

            EnsureCapacity(ref array, capacity);
        }

        /// <summary>
        /// Sets the array to exactly the given size, keeping the contents that fit.
        /// </summary>
        public static void Resize<T>(ref T[] array, int size)
        {
            if (array == null)
            {
                array = new T[size];
            }
            else if (array.Length != size)
            {
                Array.Resize(ref array, size);
            }
        }

        /// <summary>
        /// Gets a new array with the elements of the source (null for null).
        /// </summary>
        public static T[] CopyArray<T>(T[] source)
        {
            if (source == null)
            {
                return null;
            }

            var copy = new T[source.Length];
            Array.Copy(source, copy, source.Length);
            return copy;
        }
    }
}
