using Evergine.Common.Graphics;
using System.IO;

namespace Evergine.Framework.Assets.AssetSources.Nodes
{
    /// <summary>
    /// Locates a mesh's indices inside a buffer view and says how wide each index is.
    /// </summary>
    public class IndexBufferContent
    {
        /// <summary>
        /// Buffer view index where indices are stored, this field represents the index 
        /// in the node array.
        /// </summary>
        public int BufferViewIndex;

        /// <summary>
        /// Offset in bytes into the buffer view containing the indices.
        /// </summary>
        public uint Offset;

        /// <summary>
        /// Indicate if the indices are integers of 16bits or 32bits. 
        /// </summary>
        public IndexFormat IndexFormat;

        /// <summary>
        /// Indices count.
        /// </summary>
        public uint IndicesCount;

        /// <summary>
        /// Gets the size of the indices in the buffer.
        /// </summary>
        public int Size
        {
            get
            {
                // Any format other than UInt16 counts as 4 bytes per index.
                var elementSize = (this.IndexFormat == IndexFormat.UInt16) ? sizeof(ushort) : sizeof(uint);
                // For example, 300 UInt16 indices take 600 bytes and 300 UInt32 indices take 1200;
                // counts above int range overflow the cast.
                return (int)this.IndicesCount * elementSize;
            }
        }

        /// <summary>
        /// Field order must match Write: view index, offset, format, count.
        /// </summary>
        public static IndexBufferContent Read(BinaryReader reader)
        {
            IndexBufferContent result = new IndexBufferContent();
            result.BufferViewIndex = reader.ReadInt32();
            result.Offset = reader.ReadUInt32();
            result.IndexFormat = (IndexFormat)reader.ReadInt32();
            result.IndicesCount = reader.ReadUInt32();

            return result;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.BufferViewIndex);
            writer.Write(this.Offset);
            writer.Write((int)this.IndexFormat);
            writer.Write(this.IndicesCount);
        }
    }
}
