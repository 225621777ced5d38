/*
 * Loads a prefab whose stream holds only binary prefab data. ImportHeader creates an empty source
 * without reading, and ImportData reads a PrefabDataPart from the very start of the stream.
 */
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using System.IO;

namespace Evergine.Framework.Assets.Importers
{
    public class PrefabImporter : AAssetImporter<PrefabSource>
    {
        public static readonly string FileExtension = ".weprefab";

        public override string[] Extensions { get { return new string[] { FileExtension }; } }

        public override void ImportHeader(Stream stream, out PrefabSource resource)
        {
            resource = new PrefabSource();
        }

        public override void ImportData(Stream stream, PrefabSource resource, bool rawAsset = false)
        {
            stream.Seek(0, SeekOrigin.Begin);

            // Disposing this reader also closes the stream that was passed in.
            using (var reader = new BinaryReader(stream))
            {
                resource.PrefabData = PrefabDataPart.Read(reader);
            }
        }
    }
}
