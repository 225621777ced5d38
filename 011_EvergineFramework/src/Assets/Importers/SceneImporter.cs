/*
 * Loads a scene whose stream holds only YAML. ImportHeader creates an empty source without
 * reading. ImportData deserializes from the start of the stream into a SceneModel, then copies its
 * reference counts, items and managers into a new SceneDataPart.
 */
using Evergine.Common.Serialization;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.AssetSources.Entities;
using System.IO;

namespace Evergine.Framework.Assets.Importers
{
    public class SceneImporter : AAssetImporter<SceneSource>
    {
        public static readonly string FileExtension = ".wescene";

        public override string[] Extensions { get { return new string[] { FileExtension }; } }

        public override void ImportHeader(Stream stream, out SceneSource resource)
        {
            resource = new SceneSource();
        }

        public override void ImportData(Stream stream, SceneSource resource, bool rawAsset = false)
        {
            stream.Seek(0, SeekOrigin.Begin);
            SceneModel sceneData = new SceneModel();
            sceneData = SerializerYaml.GetSerializer<SceneModel>().DeserializeInto(stream, sceneData);
            resource.SceneData = new SceneDataPart();

            foreach(var reference in sceneData.ReferenceCounter)
            {
                resource.SceneData.ReferenceCounter.Add(reference.Key, reference.Value);
            }

            // Items and Managers may be missing from the YAML, so each is copied only when it is
            // non-null, which leaves the part's lists as they were created.
            if (sceneData?.Items != null)
            {
                resource.SceneData.Items.AddRange(sceneData.Items);
            }

            if(sceneData?.Managers != null)
            {
                resource.SceneData.Managers.AddRange(sceneData.Managers);
            }
        }
    }
}
