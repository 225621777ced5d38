/*
 * Holds one sampler info part and returns it as the only entry of a new AssetParts list on each
 * read.
 */
using Evergine.Framework.Assets.AssetParts;
using System.Collections.Generic;

namespace Evergine.Framework.Assets.AssetSources
{
    public class SamplerSource : AssetSource
    {
        public SamplerInfoPart SamplerInfo { get; set; }

        public override List<AssetPart> AssetParts
        {
            get { return new List<AssetPart>() { SamplerInfo }; }
        }
    }
}
