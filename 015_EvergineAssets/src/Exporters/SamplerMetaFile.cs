using Evergine.Common.Graphics;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Sampler MetaFile for *.wesp, holding a sampler state description.
    /// </summary>
    public class SamplerMetaFile : AssetMetafile<SamplerProfile, SamplerExporter>
    {
        /// <summary>
        /// Metafile extension for sampler assets.
        /// </summary>
        public static readonly string Extension = ".wesp";

        /// <inheritdoc/>
        public override string ExtensionMetafile => Extension;

        public SamplerStateDescription Description;

        public SamplerMetaFile(SamplerStateDescription description)
            : base(new SamplerProfile())
        {
            this.Description = description;
        }

        public SamplerMetaFile()
            : this(SamplerStateDescription.Default)
        {
        }
    }
}
