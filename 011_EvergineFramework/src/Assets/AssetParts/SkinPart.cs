/*
 * Serializes a skin as its name, the root joint index, a count-prefixed list of node indices and
 * an inverse-bind-pose accessor.
 */
using Evergine.Framework.Assets.GltfModel;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class SkinPart : AssetPart
    {
        public string Name;
        public AccessorModel InverseBindPoses;
        public int[] Nodes;
        public int RootJoint;

        public static SkinPart Read(BinaryReader reader)
        {
            SkinPart skinPart = new SkinPart();

            skinPart.Name = reader.ReadString();
            skinPart.RootJoint = reader.ReadInt32();

            // Count prefix: three nodes are stored as 3 followed by three Int32 values.
            int numNodes = reader.ReadInt32();
            skinPart.Nodes = new int[numNodes];
            for (int i = 0; i < numNodes; i++)
            {
                skinPart.Nodes[i] = reader.ReadInt32();
            }

            skinPart.InverseBindPoses = AccessorModel.Read(reader);

            return skinPart;
        }

        public override void Write(BinaryWriter writer)
        {
            // A null name is written as empty, so it reads back as an empty string.
            writer.Write(this.Name ?? string.Empty);
            writer.Write(this.RootJoint);

            // Null Nodes are written as a count of zero and read back as an empty array, not null.
            int numNodes = this.Nodes != null ? this.Nodes.Length : 0;
            writer.Write(numNodes);
            for (int i = 0; i < numNodes; i++)
            {
                writer.Write(this.Nodes[i]);
            }

            // Read always calls AccessorModel.Read at this position, so something must be written
            // here in both branches.
            if (this.InverseBindPoses != null)
            {
                this.InverseBindPoses.Write(writer);
            }
            else
            {
                writer.Write(-1); // An Accessor has this value in the Buffer property if it's uninitialized
            }
        }
    }
}
