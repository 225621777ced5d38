/*
 * Groups an effect's info part with its file parts. AssetParts lists the info part first, then
 * each file part in array order. Free calls the base Free and then frees each file part.
 */
using Evergine.Framework.Assets.AssetParts;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Assets.AssetSources
{
    public class EffectSource : AssetSource
    {
        public EffectInfoPart EffectInfo { get; set; }

        public FileInfoPart[] FileDataArray { get; set; }

        public override List<AssetPart> AssetParts
        {
            get
            {
                List<AssetPart> result = new List<AssetPart>();
                result.Add(this.EffectInfo);

                for (int i = 0; i < this.FileDataArray.Length; i++)
                {
                    result.Add(this.FileDataArray[i]);
                }

                return result;
            }
        }

        public override void Free()
        {
            base.Free();

            if (this.FileDataArray != null)
            {
                // Free skips the file parts when FileDataArray is null.
                Array.ForEach(this.FileDataArray, x => x.Free());
            }
        }
    }
}
