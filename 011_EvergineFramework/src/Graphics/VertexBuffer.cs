using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// A byte range of a GPU buffer holding vertices laid out as described.
    /// </summary>
    public class VertexBuffer : GraphicBuffer
    {
        public readonly LayoutDescription LayoutDescription;

        /// <summary>
        /// Gets the number of vertices in the range.
        /// </summary>
        public int VertexCount => this.LayoutDescription.Stride == 0 ? 0 : this.Size / (int)this.LayoutDescription.Stride;

        /// <summary>
        /// A non-positive size means the whole buffer.
        /// </summary>
        public VertexBuffer(Buffer buffer, LayoutDescription layoutDescription, int offset = 0, int size = -1, nint data = 0)
            : base(buffer, offset, size, data)
        {
            this.LayoutDescription = layoutDescription;
        }
    }
}
