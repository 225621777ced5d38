/*
 * Sound asset made of an info part and a data part.
 */
using System.Collections.Generic;
using Evergine.Common.Attributes;
using Evergine.Framework.Assets.AssetParts;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Sound source.
    /// </summary>
    public class SoundSource : AssetSource
    {
        public SoundInfoPart SoundInfo { get; set; }
        [IgnoreEvergine]
        public SoundDataPart SoundData { get; set; }

        /// <summary>
        /// Rebuilt on each read, with the info part before the data part.
        /// </summary>
        public override List<AssetPart> AssetParts => new List<AssetPart>
        {
            this.SoundInfo,
            this.SoundData
        };

        /// <summary>
        /// Releases only the data part and skips it when it is unset; the info part is left
        /// untouched.
        /// </summary>
        public override void Free()
        {
            base.Free();

            this.SoundData?.Free();
        }
    }
}
