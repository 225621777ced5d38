/*
 * Turns a PrefabSource into a Prefab, and each successful result carries the source Id. A root
 * generator function, when present, is passed on by itself. Otherwise a stored root entity model
 * is passed on together with the reference counter. A null PrefabData, or data holding neither,
 * ends in an ArgumentException.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Common.Helpers;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Prefabs;
using Evergine.Framework.Services;
using System.Collections.Generic;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Prefab source loader.
    /// </summary>
    /// <seealso cref="AssetSourceLoadableConverter{PrefabSource, Prefab}" />
    public class PrefabSourceConverter : AssetSourceLoadableConverter<PrefabSource, Prefab>
    {
        private readonly AssetsService assetsService;

        /// <inheritdoc/>
        public override string ExportedExtension => EvergineAssetFileExtensions.PrefabFileExtension;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrefabSourceConverter" /> class.
        /// </summary>
        /// <param name="assetsService">AssetsService object.</param>
        public PrefabSourceConverter(AssetsService assetsService)
        {
            this.assetsService = assetsService;
        }

        /// <inheritdoc/>
        public override Prefab Convert(PrefabSource source)
        {
            // The generator is checked first, so when both a generator and a root are set, the
            // root model is ignored.
            if (source.PrefabData?.RootGenerator is Func<Dictionary<Guid, int>, EntityItemModel> rootGenerator)
            {
                return new Prefab(this.assetsService, rootGenerator)
                {
                    Id = source.Id,
                };
            }
            else if (source.PrefabData?.Root is EntityItemModel root)
            {
                return new Prefab(this.assetsService, root, source.PrefabData?.ReferenceCounter)
                {
                    Id = source.Id,
                };
            }

            // This is reached when PrefabData is null or holds neither a generator nor a root
            // entity model.
            throw new ArgumentException("PrefabSource contains null Root entity");
        }
    }
}
