/*
 * Records a model's buffer views, node names and named material references for an asset stream.
 * Write emits the Guid, then each of the three lists as an int count followed by its items, with
 * each material as a string name and a 16-byte Guid. Read rebuilds the lists in that order.
 * AnimationTracks and EmbeddedResources are read and written by neither method, so they are null
 * after Read.
 */
using Evergine.Common.Attributes;
using Evergine.Exporter.Assets.Model.Animations;
using Evergine.Framework.Assets.GltfModel;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class ModelInfoPart : AssetPart
    {
        [IgnoreEvergine]
        public List<BufferViewModel> BufferViews;

        public List<string> Nodes { get; set; }

        public List<(string, Guid)> Materials { get; set; }

        public List<AnimationClipModel> AnimationTracks { get; set; }

        public List<string> EmbeddedResources { get; set; }

        /// <summary>
        /// BufferViews, Nodes and Materials must all be set before calling, because each is
        /// dereferenced for its count.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());

            writer.Write(this.BufferViews.Count);
            foreach (var bufferView in this.BufferViews)
            {
                bufferView.Write(writer);
            }

            writer.Write(this.Nodes.Count);
            {
                foreach (string node in this.Nodes)
                {
                    writer.Write(node);
                }
            }

            writer.Write(this.Materials.Count);
            // Each tuple is split into its name and then its Guid; Read puts the pair back
            // together in the same order.
            foreach ((var name, var guid) in this.Materials)
            {
                writer.Write(name);
                writer.Write(guid.ToByteArray());
            }
        }

        public static ModelInfoPart Read(BinaryReader reader)
        {
            ModelInfoPart modelInfoPart = new ModelInfoPart()
            {
                Id = new Guid(reader.ReadBytes(16)),
                BufferViews = new List<BufferViewModel>()
            };

            int bufferViewCount = reader.ReadInt32();
            for (int i = 0; i < bufferViewCount; i++)
            {
                modelInfoPart.BufferViews.Add(BufferViewModel.Read(reader));
            }

            modelInfoPart.Nodes = new List<string>();
            int nodeCount = reader.ReadInt32();
            for (int i = 0; i < nodeCount; i++)
            {
                modelInfoPart.Nodes.Add(reader.ReadString());
            }

            modelInfoPart.Materials = new List<(string, Guid)>();
            int materialCount = reader.ReadInt32();
            for (int i = 0; i < materialCount; i++)
            {
                string name = reader.ReadString();
                Guid guid = new Guid(reader.ReadBytes(16));
                modelInfoPart.Materials.Add((name, guid));
            }

            return modelInfoPart;
        }
    }
}
