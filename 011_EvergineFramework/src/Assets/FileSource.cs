/*
 * Asset source for plain files: it resolves to the default importer whatever the name.
 */
using System.Collections.Generic;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// FileSource.
    /// </summary>
    public class FileSource : AssetSource
    {
        /// <summary>
        /// It is null rather than empty, so the AssetSource part helpers throw on this source.
        /// </summary>
        public override List<AssetPart> AssetParts => null;

        public override IAssetImporter GetImporter(string fileName)
        {
            return AssetImportManager.DefaultImporter;
        }
    }
}
