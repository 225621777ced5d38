/*
 * Holds one post-processing graph info part and returns it as the only entry of a new AssetParts
 * list on each read.
 */
using Evergine.Framework.Assets.AssetParts;
using System.Collections.Generic;

namespace Evergine.Framework.Assets.AssetSources
{
    public class PostProcessingGraphSource : AssetSource
    {
        public PostProcessingGraphInfoPart PostProcessingGraphInfo { get; set; }

        public override List<AssetPart> AssetParts
        {
            get { return new List<AssetPart>() { PostProcessingGraphInfo }; }
        }
    }
}
