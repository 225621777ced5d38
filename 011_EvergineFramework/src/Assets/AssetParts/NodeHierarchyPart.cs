/*
 * Stores a model's node tree as a flat node list plus the indices of its root nodes and optional
 * level-of-detail entries. Write emits the Guid, the counted nodes, the counted root indices and a
 * counted LOD list. Read follows the same order and hands each node and LOD entry to its own
 * type's Read.
 */
using Evergine.AssetSources.Nodes;
using Evergine.Common.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class NodeHierarchyPart : AssetPart
    {
        public List<NodeInfo> Nodes { get; set; }

        /// <summary>
        /// Entries are plain ints that Read and Write pass through unchanged.
        /// </summary>
        public int[] RootNodes { get; set; }

        public LODContent[] LOD { get; set; }

        /// <summary>
        /// Nodes and RootNodes must be non-null, since their counts are read directly; only LOD may
        /// be null.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());

            // Nodes
            writer.Write(this.Nodes.Count);
            foreach (NodeInfo node in this.Nodes)
            {
                node.Write(writer);
            }

            // Root Nodes
            writer.Write(this.RootNodes.Length);
            foreach (int rootNode in this.RootNodes)
            {
                writer.Write(rootNode);
            }

            // LOD
            if (this.LOD != null)
            {
                writer.Write(this.LOD.Length);
                foreach (LODContent lOD in this.LOD)
                {
                    lOD.Write(writer);
                }
            }
            else
            {
                // A null LOD writes 0, and Read leaves LOD null for a count of 0, so both null and
                // an empty array come back as null.
                writer.Write(0);
            }
        }

        public static NodeHierarchyPart Read(BinaryReader reader)
        {
            var hierarchyInfo = new NodeHierarchyPart();
            hierarchyInfo.Id = new Guid(reader.ReadBytes(16));

            hierarchyInfo.Nodes = new List<NodeInfo>();
            int nodeCount = reader.ReadInt32();
            for (int i = 0; i < nodeCount; i++)
            {
                hierarchyInfo.Nodes.Add(NodeInfo.Read(reader));
            }

            int rootNodesCount = reader.ReadInt32();
            hierarchyInfo.RootNodes = new int[rootNodesCount];

            for (int i = 0; i < rootNodesCount; i++)
            {
                hierarchyInfo.RootNodes[i] = reader.ReadInt32();
            }

            int lodCount = reader.ReadInt32();
            if (lodCount > 0)
            {
                hierarchyInfo.LOD = new LODContent[lodCount];

                for (int i = 0; i < lodCount; i++)
                {
                    hierarchyInfo.LOD[i] = LODContent.Read(reader);
                }
            }

            return hierarchyInfo;
        }
    }
}
