using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A GPU buffer. A backend creates it through <see cref="ResourceFactory.CreateBuffer(IntPtr, ref BufferDescription, string)"/>.
    /// </summary>
    public abstract class Buffer : GraphicsResource
    {
        public BufferDescription Description;

        /// <summary>
        /// Counts the updates of the buffer contents, so users can tell when their copy is stale.
        /// </summary>
        public int UpdateCounter;

        protected Buffer(GraphicsContext context, ref BufferDescription description)
            : base(context)
        {
            this.Description = description;
        }

        /// <summary>
        /// A transition of a buffer between uses, recorded before a pass that reads or writes it.
        /// </summary>
        public struct Barrier
        {
            public Buffer Buffer;
            public ResourceType Type;
            public ShaderStages Stages;

            public Barrier(Buffer buffer, ResourceType type, ShaderStages stages)
            {
                this.Buffer = buffer;
                this.Type = type;
                this.Stages = stages;
            }
        }
    }
}
