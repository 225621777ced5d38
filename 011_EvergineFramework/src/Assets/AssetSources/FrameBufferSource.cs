/*
 * Holds one frame buffer info part and returns it as the only entry of AssetParts, in a new list
 * built on each read.
 */
using Evergine.Framework.Assets.AssetParts;
using System.Collections.Generic;

namespace Evergine.Framework.Assets.AssetSources
{
    public class FrameBufferSource : AssetSource
    {
        public FrameBufferInfoPart FrameBufferInfo { get; set; }

        public override List<AssetPart> AssetParts
        {
            get { return new List<AssetPart>() { this.FrameBufferInfo }; }
        }
    }
}
