/*
 * Holds scene items, managers and a reference count per Guid, but stores only the item list, as
 * YAML, directly through the underlying stream.
 */
using System.Collections.Generic;
using System.IO;

using Evergine.Common.Serialization;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Assets.AssetParts
{
    public class SceneDataPart : AssetPart
    {
        public List<SceneItemModel> Items { get; }

        public List<SceneManager> Managers { get; }

        public Dictionary<System.Guid, int> ReferenceCounter { get; }

        public SceneDataPart()
        {
            this.ReferenceCounter = new Dictionary<System.Guid, int>();
            this.Items = new List<SceneItemModel>();
            this.Managers = new List<SceneManager>();
        }

        public static SceneDataPart Read(BinaryReader reader)
        {
            var assetPart = new SceneDataPart();
            var yamlText = SerializerYaml.GetSerializer<List<SceneItemModel>>();
            // Deserializes straight from the reader's base stream; the as cast yields null if the
            // result is not that list type, and AddRange then throws.
            var data = yamlText.Deserialize(reader.BaseStream) as List<SceneItemModel>;
            assetPart.Items.AddRange(data);

            return assetPart;
        }

        public override void Write(BinaryWriter writer)
        {
            var yamlText = SerializerYaml.GetSerializer<List<SceneItemModel>>();
            // Managers and ReferenceCounter are not written, so reading back gives empty ones.
            yamlText.Serialize(writer.BaseStream, this.Items);
        }
    }
}
