using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A compiled graphics pipeline, created from a <see cref="GraphicsPipelineDescription"/>.
    /// </summary>
    public abstract class GraphicsPipelineState : IDisposable
    {
        public GraphicsPipelineDescription Description;

        protected GraphicsPipelineState(ref GraphicsPipelineDescription description)
        {
            this.Description = description;
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// A compiled compute pipeline, created from a <see cref="ComputePipelineDescription"/>.
    /// </summary>
    public abstract class ComputePipelineState : IDisposable
    {
        public ComputePipelineDescription Description;

        protected ComputePipelineState(ref ComputePipelineDescription description)
        {
            this.Description = description;
        }

        public abstract string Name { get; set; }

        public abstract void Dispose();
    }

    /// <summary>
    /// A shader module created from compiled byte code.
    /// </summary>
    public abstract class Shader : IDisposable
    {
        public ShaderDescription Description;

        protected Shader(GraphicsContext context, ref ShaderDescription description)
        {
            this.Description = description;
        }

        public abstract string Name { get; set; }

        public abstract void Dispose();
    }

    /// <summary>
    /// A heap of GPU queries (timestamps, occlusion).
    /// </summary>
    public abstract class QueryHeap : IDisposable
    {
        public QueryHeapDescription Description;

        protected QueryHeap(GraphicsContext context, ref QueryHeapDescription description)
        {
            this.Description = description;
        }

        /// <summary>
        /// Reads <paramref name="count"/> results from <paramref name="startIndex"/> into the array;
        /// returns false while they are not ready.
        /// </summary>
        public abstract bool ReadData(uint startIndex, uint count, ulong[] results);

        public abstract void Dispose();
    }

    public struct QueryHeapDescription
    {
        public QueryType Type;
        public uint QueryCount;

        public QueryHeapDescription(QueryType type, uint queryCount)
        {
            this.Type = type;
            this.QueryCount = queryCount;
        }
    }
}
