/*
 * Prefab asset whose only part is PrefabData.
 */
using System.Collections.Generic;
using Evergine.Framework.Assets.AssetParts;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// PrefabSource.
    /// </summary>
    public class PrefabSource : AssetSource
    {
        /// <summary>
        /// PrefabDataPart.
        /// </summary>
        public PrefabDataPart PrefabData;

        /// <summary>
        /// Rebuilt on each read, and it holds PrefabData even when that field is null.
        /// </summary>
        public override List<AssetPart> AssetParts => new List<AssetPart>
        {
            this.PrefabData
        };
    }
}
