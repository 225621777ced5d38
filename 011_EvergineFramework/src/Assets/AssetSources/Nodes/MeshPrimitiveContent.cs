/*
 * Reads and writes a mesh primitive and its morph targets as binary. Read and Write walk the same
 * field order: topology, an index buffer presence flag and the optional index buffer, the skinning
 * flag, the material index, a counted list of morph target slots, a counted list of vertex
 * buffers, and then a nullable bounding box. Each morph slot is handled by MorphTargetDescription.
 * The stream holds no field markers, so a change to one side's order must be mirrored in the
 * other.
 */
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.GltfModel;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evergine.Framework.Assets.AssetSources.Nodes
{
    public class MeshPrimitiveContent
    {
        public BoundingBox? BoundingBox = null;
        public int MaterialIndex = 0;

        [IgnoreEvergineAttribute]
        public MorphTargetDescription[] MorphTargetSlots { get; set; }

        public bool IsSkinned { get; set; }
        public IndexBufferContent IndexBuffer { get; set; }
        public PrimitiveTopology Topology { get; set; }

        [IgnoreEvergineAttribute]
        public VertexBufferContent[] VertexBuffers { get; set; }

        public static MeshPrimitiveContent Read(BinaryReader reader)
        {
            MeshPrimitiveContent result = new MeshPrimitiveContent();

            result.Topology = (PrimitiveTopology)reader.ReadInt32();

            // A single boolean says whether an IndexBufferContent follows; when it is false,
            // IndexBuffer keeps its default and the next value read is the skinning flag.
            var hasIndexBuffer = reader.ReadBoolean();
            if (hasIndexBuffer)
            {
                result.IndexBuffer = IndexBufferContent.Read(reader);
            }

            result.IsSkinned = reader.ReadBoolean();
            result.MaterialIndex = reader.ReadInt32();

            // The array is sized from the stored count, so a count of zero gives an empty array
            // rather than null.
            var morphTargetSlotsCount = reader.ReadInt32();
            result.MorphTargetSlots = new MorphTargetDescription[morphTargetSlotsCount];
            for (int i = 0; i < morphTargetSlotsCount; i++)
            {
                result.MorphTargetSlots[i] = MorphTargetDescription.Read(reader);
            }

            var vertexBufferCount = reader.ReadInt32();
            result.VertexBuffers = new VertexBufferContent[vertexBufferCount];
            for (int i = 0; i < vertexBufferCount; i++)
            {
                result.VertexBuffers[i] = VertexBufferContent.Read(reader);
            }

            result.BoundingBox = reader.ReadNullableBoundingBox();

            return result;
        }

        internal void Write(BinaryWriter writer)
        {
            writer.Write((int)this.Topology);
            writer.Write(this.IndexBuffer != null);
            if (this.IndexBuffer != null)
            {
                this.IndexBuffer.Write(writer);
            }

            writer.Write(this.IsSkinned);
            writer.Write(this.MaterialIndex);
            // A null MorphTargetSlots is written as a count of zero, so after a round trip it
            // comes back as an empty array.
            int morphTragetSlotCount = this.MorphTargetSlots != null ? this.MorphTargetSlots.Length : 0;
            writer.Write(morphTragetSlotCount);
            for (int i = 0; i < morphTragetSlotCount; i++)
            {
                this.MorphTargetSlots[i].Write(writer);
            }

            writer.Write(this.VertexBuffers.Length);
            for (int i = 0; i < this.VertexBuffers.Length; i++)
            {
                this.VertexBuffers[i].Write(writer);
            }

            writer.Write(this.BoundingBox);
        }
    }

    /// <summary>
    /// Morph target data: a name, an optional index buffer number, vertex element accessors keyed
    /// by semantic and semantic index, and an optional bounding box.
    /// </summary>
    public struct MorphTargetDescription
    {
        public Dictionary<SemanticStruct, AccessorModel> VertexElements;
        public string Name;
        public int? IndexBuffer;
        public BoundingBox? BoundingBox;

        public static MorphTargetDescription Read(BinaryReader reader)
        {
            MorphTargetDescription result = new MorphTargetDescription();

            result.Name = reader.ReadString();

            // A negative stored value means there is no index buffer, and Write stores -1 for a
            // null IndexBuffer; any value of zero or more is kept as it is.
            var indexBuffer = reader.ReadInt32();
            if (indexBuffer >= 0)
            {
                result.IndexBuffer = indexBuffer;
            }
            else
            {
                result.IndexBuffer = null;
            }

            result.VertexElements = MorphTargetDescription.ReadVertexElements(reader);
            result.BoundingBox = reader.ReadNullableBoundingBox();

            return result;
        }

        /// <summary>
        /// Reads a count and then that many entries, each made of a semantic as an int, a semantic
        /// index as a uint and an accessor. If two entries share a semantic and an index, the later
        /// one overwrites the earlier.
        /// </summary>
        private static Dictionary<SemanticStruct, AccessorModel> ReadVertexElements(BinaryReader reader)
        {
            var vertexElements = new Dictionary<SemanticStruct, AccessorModel>();

            var size = reader.ReadInt32();
            for (int i = 0; i < size; i++)
            {
                ElementSemanticType semantic = (ElementSemanticType)reader.ReadInt32();
                uint semanticIndex = reader.ReadUInt32();

                AccessorModel accessor = AccessorModel.Read(reader);

                SemanticStruct semanticKey = new SemanticStruct(semantic, semanticIndex);
                vertexElements[semanticKey] = accessor;
            }

            return vertexElements;
        }

        internal void Write(BinaryWriter writer)
        {
            // A null Name is written as an empty string, so Read returns an empty string rather
            // than null.
            writer.Write(this.Name ?? string.Empty);
            writer.Write(this.IndexBuffer.HasValue ? this.IndexBuffer.Value : -1);
            this.WriteVertexElements(this.VertexElements, writer);
            writer.Write(this.BoundingBox);
        }

        /// <summary>
        /// Writes the entry count and then each key and accessor in dictionary enumeration order;
        /// Read does not depend on that order.
        /// </summary>
        private void WriteVertexElements(Dictionary<SemanticStruct, AccessorModel> vertexElements, BinaryWriter writer)
        {
            writer.Write(vertexElements.Count);
            foreach (var dictData in vertexElements)
            {
                writer.Write((int)dictData.Key.Semantic);
                writer.Write(dictData.Key.SemanticIndex);

                dictData.Value.Write(writer);
            }
        }
    }
}
