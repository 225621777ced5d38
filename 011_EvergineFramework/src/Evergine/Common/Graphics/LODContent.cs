/*
 * Serializes a level-of-detail entry: its level number, a screen-coverage value and the node
 * indices it uses. Write and Read handle the fields in the same order, and a count comes before
 * the node list.
 */
using System.IO;

namespace Evergine.Common.Graphics
{
    public class LODContent
    {
        public int LOD;

        public float ScreenCoverage;

        public int[] Nodes;

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.LOD);
            writer.Write(this.ScreenCoverage);

            // Nodes must be non-null here. Read always creates an array, which is empty when the
            // stored count is zero.
            writer.Write(this.Nodes.Length);
            for (int i = 0; i < this.Nodes.Length; i++)
            {
                writer.Write(this.Nodes[i]);
            }
        }

        public static LODContent Read(BinaryReader reader)
        {
            LODContent content = new LODContent();

            content.LOD = reader.ReadInt32();
            content.ScreenCoverage = reader.ReadSingle();

            int nodesCount = reader.ReadInt32();
            content.Nodes = new int[nodesCount];
            for (int i = 0; i < nodesCount; i++)
            {
                content.Nodes[i] = reader.ReadInt32();
            }

            return content;
        }
    }
}
