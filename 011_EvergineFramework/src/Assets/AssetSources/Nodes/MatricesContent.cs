using Evergine.Common.Graphics;
using System.IO;

namespace Evergine.Framework.Assets.AssetSources.Nodes
{
    /// <summary>
    /// Locates a run of matrices inside a buffer view.
    /// </summary>
    public class MatricesContent
    {
        /// <summary>
        /// Buffer view index where matrices are stored, this field represents the index 
        /// in the node array.
        /// </summary>
        public int BufferViewIndex;

        /// <summary>
        /// Offset in bytes into the buffer view containing the matrices.
        /// </summary>
        public uint Offset;

        /// <summary>
        /// Number of stored matrices.
        /// </summary>
        public uint NumMatrices;

        public static MatricesContent Read(BinaryReader reader)
        {
            MatricesContent result = new MatricesContent
            {
                BufferViewIndex = reader.ReadInt32(),
                Offset = reader.ReadUInt32(),
                NumMatrices = (uint)reader.ReadInt32(),
            };

            return result;
        }

        /// <summary>
        /// Field order must match Read: view index, offset, count.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.BufferViewIndex);
            writer.Write(this.Offset);
            writer.Write(this.NumMatrices);
        }
    }
}
