using System;

namespace Evergine.Common.Graphics
{
    using System;

    /// <summary>
    /// Bind flags to allow bind resources to the pipeline.
    /// </summary>
    [Flags]
    public enum BufferFlags
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Bind a buffer as a vertex buffer to the input-assembler stage.
        /// </summary>
        VertexBuffer = 1 << 0,

        /// <summary>
        /// Bind a buffer as a index buffer to the input-assembler stage.
        /// </summary>
        IndexBuffer = 1 << 1,

        /// <summary>
        /// Bind a buffer as a constant buffer to a shader stage; this flag may NOT be combined with any other bind flag. 
        /// </summary>
        ConstantBuffer = 1 << 2,

        /// <summary>
        /// Binds a buffer or texture as a shader resource for a shader stage.
        /// </summary>
        ShaderResource = 1 << 3,

        /// <summary>
        /// Indicates that buffer is going to be used as a acceleration structure object.
        /// </summary>
        AccelerationStructure = 1 << 4,

        /// <summary>
        /// Bind a texture as a target for the output stage.
        /// </summary>
        RenderTarget = 1 << 5,

        /// <summary>
        /// Binds a unordered access resource.
        /// </summary>
        UnorderedAccess = 1 << 6,

        /// <summary>
        /// Indicates the buffer is going to be defined as a structure.
        /// </summary>
        Structured = 1 << 7,

        /// <summary>
        ///  Indicates the buffer is going to be define as a indirect buffer.
        /// </summary>
        IndirectBuffer = 1 << 8,

        /// <summary>
        /// Indicates the buffer is read and written as raw bytes (byte address buffer).
        /// </summary>
        RawBuffer = 1 << 9,
    }
}
