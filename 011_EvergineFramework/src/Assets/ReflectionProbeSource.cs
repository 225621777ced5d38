/*
 * Reflection probe asset made of probe info plus info and data parts for an irradiance texture and
 * a radiance texture.
 */
using System.Collections.Generic;
using Evergine.Common.Attributes;
using Evergine.Framework.Assets.AssetParts;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Reflection Probe Source.
    /// </summary>
    public class ReflectionProbeSource : AssetSource
    {
        public ReflectionProbeInfoPart ReflectionProbeInfo { get; set; }
        public TextureInfoPart IrradianceTextureInfo { get; set; }
        [IgnoreEvergine]
        public TextureDataPart IrradianceTextureData { get; set; }
        public TextureInfoPart RadianceTextureInfo { get; set; }
        [IgnoreEvergine]
        public TextureDataPart RadianceTextureData { get; set; }

        /// <summary>
        /// The order is probe info, the two texture infos with radiance first, then the two data
        /// parts with radiance first. This differs from the declaration order, and the list is
        /// rebuilt on each read.
        /// </summary>
        public override List<AssetPart> AssetParts => new List<AssetPart>
        {
            this.ReflectionProbeInfo,
            this.RadianceTextureInfo,
            this.IrradianceTextureInfo,
            this.RadianceTextureData,
            this.IrradianceTextureData
        };
    }
}
