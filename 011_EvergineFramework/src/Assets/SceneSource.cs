/*
 * Scene asset whose only part is SceneData.
 */
using System.Collections.Generic;
using Evergine.Framework.Assets.AssetParts;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// SceneSource Class.
    /// </summary>
    public class SceneSource : AssetSource
    {
        /// <summary>
        /// SceneDataPart.
        /// </summary>
        public SceneDataPart SceneData;

        /// <summary>
        /// Rebuilt on each read, and it holds SceneData even when that field is null.
        /// </summary>
        public override List<AssetPart> AssetParts => new List<AssetPart>
        {
            this.SceneData
        };
    }
}
