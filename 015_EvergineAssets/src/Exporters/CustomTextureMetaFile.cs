using Evergine.Assets.Contents;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// A MetaFile describing a custom texture without source data.
    /// </summary>
    /// <seealso cref="AssetMetafile{CustomTextureProfile, CustomTextureExporter}" />
    public class CustomTextureMetaFile : AssetMetafile<CustomTextureProfile, CustomTextureExporter>
    {
        /// <summary>
        /// The .wect extension
        /// </summary>
        public static readonly string Extension = ".wect";

        /// <summary>
        /// Gets the extension of the metafile
        /// </summary>
        public override string ExtensionMetafile => Extension;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTextureMetaFile" /> class.
        /// </summary>
        /// <param name="textureDescription">The texture description.</param>
        public CustomTextureMetaFile(TextureDescription textureDescription)
            : base(new CustomTextureProfile(textureDescription))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomTextureMetaFile"/> class.
        /// </summary>
        public CustomTextureMetaFile()
            : base(new CustomTextureProfile())
        {
        }
    }
}
