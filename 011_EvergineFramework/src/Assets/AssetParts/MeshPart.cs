/*
 * Describes one mesh of a model: its name, skin index, morph target weights, optional bounding box
 * and list of primitives. Write and Read use the same order: Guid, name, skin, morph count
 * followed by that many floats, the nullable bounding box, then a counted list of primitives.
 * MeshPrimitiveContent reads and writes each primitive. RefreshBoundingBox derives the mesh box
 * from the primitives, and Write stores whatever BoundingBox holds when it is called.
 */
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetSources.Nodes;
using Evergine.Framework.Assets.GltfModel;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evergine.Framework.Assets.AssetParts
{
    public class MeshPart : AssetPart
    {
        public string Name { get; set; }

        public int Skin { get; set; }

        public int MorphTargetCount { get; set; }

        public float[] MorphTargetWeights { get; set; }

        public BoundingBox? BoundingBox { get; set; }

        public List<MeshPrimitiveContent> MeshPrimitives;

        public static MeshPart Read(BinaryReader reader)
        {
            var meshPart = new MeshPart();
            byte[] guidBytes = reader.ReadBytes(16);
            meshPart.Id = new Guid(guidBytes);
            meshPart.Name = reader.ReadString();
            meshPart.Skin = reader.ReadInt32();
            meshPart.MorphTargetCount = reader.ReadInt32();

            meshPart.MorphTargetWeights = new float[meshPart.MorphTargetCount];
            for (int i = 0; i < meshPart.MorphTargetCount; i++)
            {
                meshPart.MorphTargetWeights[i] = reader.ReadSingle();
            }

            meshPart.BoundingBox = reader.ReadNullableBoundingBox();

            meshPart.MeshPrimitives = new List<MeshPrimitiveContent>();
            int primitivesCount = reader.ReadInt32();
            for (int i = 0; i < primitivesCount; i++)
            {
                meshPart.MeshPrimitives.Add(MeshPrimitiveContent.Read(reader));
            }

            return meshPart;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());
            writer.Write(this.Name);
            writer.Write(this.Skin);
            writer.Write(this.MorphTargetCount);

            // The loop uses MorphTargetCount rather than the array length, so MorphTargetWeights
            // must hold at least that many values.
            for (int i = 0; i < this.MorphTargetCount; i++)
            {
                writer.Write(this.MorphTargetWeights[i]);
            }

            // Pairs with ReadNullableBoundingBox in Read, so a missing box comes back as null.
            writer.Write(this.BoundingBox);

            writer.Write(this.MeshPrimitives.Count);
            for (int i = 0; i < this.MeshPrimitives.Count; i++)
            {
                this.MeshPrimitives[i].Write(writer);
            }
        }

        /// <summary>
        /// Resets the box, then merges the boxes of the primitives that have one; the others are
        /// skipped, and if none has a box the result stays null. For example, boxes (0,0,0)-(1,1,1)
        /// and (2,-1,0)-(3,0,4) merge to (0,-1,0)-(3,1,4).
        /// </summary>
        public void RefreshBoundingBox()
        {
            this.BoundingBox = null;
            for (int index = 0; index < this.MeshPrimitives.Count; index++)
            {
                MeshPrimitiveContent meshPrimitive = this.MeshPrimitives[index];
                if (meshPrimitive.BoundingBox.HasValue)
                {
                    if (this.BoundingBox == null)
                    {
                        this.BoundingBox = meshPrimitive.BoundingBox;
                    }
                    else
                    {
                        var bbox = this.BoundingBox.Value;
                        this.BoundingBox = Evergine.Mathematics.BoundingBox.CreateMerged(bbox, meshPrimitive.BoundingBox.Value);
                    }
                }
            }
        }
    }
}
