using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetParts;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Profile for <see cref="CustomTextureMetaFile"/>
    /// </summary>
    /// <seealso cref="AssetProfile" />
    public class CustomTextureProfile : AssetProfile
    {
        /// <summary>
        /// The texture information
        /// </summary>
        public TextureInfoPart TextureInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTextureProfile" /> class.
        /// </summary>
        /// <param name="textureDescription">The texture description.</param>
        public CustomTextureProfile(TextureDescription textureDescription)
        {
            // A data format of none means this part carries only the texture description, with no
            // pixel data. The parameterless constructor leaves TextureInfo null.
            this.TextureInfo = new TextureInfoPart()
            {
                Description = textureDescription,
                DataFormat = TextureInfoPart.Format.none
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTextureProfile"/> class.
        /// </summary>
        public CustomTextureProfile()
        {
        }
    }
}
