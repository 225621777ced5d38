using Evergine.Common.Graphics;
using System.IO;

namespace Evergine.Framework.Assets.AssetSources.Nodes
{
    /// <summary>
    /// Locates vertices inside a buffer view and describes their element layout and stride.
    /// </summary>
    public class VertexBufferContent
    {
        /// <summary>
        /// Buffer view index where positions are stored, this field represents the index 
        /// in the node array.
        /// </summary>
        public int BufferViewIndex;

        /// <summary>
        /// Offset in bytes into the buffer view containing the first vertex coordinates.
        /// </summary>
        public uint VertexOffsetInBytes;

        /// <summary>
        /// Vertex count.
        /// </summary>
        public uint VertexCount;

        /// <summary>
        /// Describes the layout of vertex elements in the vertex buffer
        /// </summary>
        public LayoutDescription LayoutDescription;

        public static VertexBufferContent Read(BinaryReader reader)
        {
            VertexBufferContent file = new VertexBufferContent();
            file.BufferViewIndex = reader.ReadInt32();
            file.VertexOffsetInBytes = reader.ReadUInt32();
            file.VertexCount = reader.ReadUInt32();

            LayoutDescription layout = new LayoutDescription();
            // Each element is stored as semantic, semantic index, format and offset, then the
            // stride follows all elements.
            var elementsCount = reader.ReadInt32();
            for (int i = 0; i < elementsCount; i++)
            {
                ElementDescription element = new ElementDescription(); ;
                element.Semantic = (ElementSemanticType)reader.ReadInt32();
                element.SemanticIndex = reader.ReadUInt32();
                element.Format = (ElementFormat)reader.ReadInt32();
                element.Offset = reader.ReadInt32();

                layout.Add(element);
            }

            // The stride is stored, not recomputed from the elements, so padding between vertices
            // survives.
            layout.Stride = reader.ReadUInt32();
            file.LayoutDescription = layout;

            return file;
        }

        /// <summary>
        /// Field order must match Read exactly: view, offset, count, elements, stride.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.BufferViewIndex);
            writer.Write(this.VertexOffsetInBytes);
            writer.Write(this.VertexCount);

            writer.Write(this.LayoutDescription.Elements.Count);
            for (int i = 0; i < this.LayoutDescription.Elements.Count; i++)
            {
                ElementDescription element = this.LayoutDescription.Elements[i];
                writer.Write((int)element.Semantic);
                writer.Write(element.SemanticIndex);
                writer.Write((int)element.Format);
                writer.Write(element.Offset);
            }

            writer.Write(this.LayoutDescription.Stride);
        }
    }
}
