/*
 * Holds one material info part and returns it as the only entry of AssetParts, in a new list built
 * on each read.
 */
using Evergine.Framework.Assets.AssetParts;
using System.Collections.Generic;

namespace Evergine.Framework.Assets.AssetSources
{
    public class MaterialSource : AssetSource
    {
        public MaterialInfoPart MaterialInfo { get; set; }

        public override List<AssetPart> AssetParts
        {
            get { return new List<AssetPart>() { MaterialInfo }; }
        }
    }
}
