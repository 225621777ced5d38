/*
 * Index buffer view over a GPU buffer that records the index format, the index count and whether
 * winding should be flipped.
 */
using System;
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Graphics
{
    public class IndexBuffer : GraphicBuffer
    {
        public readonly IndexFormat IndexFormat;
        public bool FlipWinding;
        public readonly int IndexCount;
        /// <summary>
        /// Bytes per index: 2 for UInt16, 4 for UInt32, and 2 for any other format.
        /// </summary>
        public int ElementSizeInBytes => this.IndexFormat switch
        {
            IndexFormat.UInt16 => 2,
            IndexFormat.UInt32 => 4,
            _ => 2,
        };

        /// <summary>
        /// The default size of -1 makes the base use the whole buffer.
        /// </summary>
        public IndexBuffer(Buffer buffer, IndexFormat indexFormat = IndexFormat.UInt16, int offset = 0, int size = -1, bool flipWinding = false, nint data = 0)
            : base(buffer, offset, size, data)
        {
            // The check uses the size argument as passed, not the resolved Size.
            if (buffer.Description.SizeInBytes < offset + size)
            {
                throw new ArgumentOutOfRangeException($"Invalid Offset & Size. Buffer size[{buffer.Description.SizeInBytes}], Offset + Size = {offset + size}");
            }

            this.IndexFormat = indexFormat;
            // A 600-byte UInt16 region gives 300 indices; leftover bytes that do not fill a whole
            // index are dropped.
            this.IndexCount = this.Size / this.ElementSizeInBytes;
            this.FlipWinding = flipWinding;
        }
    }
}
