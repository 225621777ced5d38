namespace Evergine.Assets.Exporters
{
    using Evergine.Framework.Assets;

    /// <summary>
    /// Font profile.
    /// </summary>
    public class FontProfile : AssetProfile
    {
        /// <summary>
        /// Font default charset.
        /// </summary>
        public const string DefaultCharset = "[' ', '~']";

        /// <summary>
        /// Copies settings from the source's font info when present; otherwise the defaults from
        /// the parameterless constructor are kept.
        /// </summary>
        public FontProfile(FontSource source) : this()
        {
            if(source?.FontInfo != null)
            {
                this.MinGlyphSize = source.FontInfo.MinGlyphSize;
                // This may set a null or empty charset, which the exporter then replaces with the
                // default range.
                this.Charset = source.FontInfo.Charset;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FontProfile"/> class.
        /// </summary>
        public FontProfile()
        {
            // Defaults: a minimum glyph size of 32 and the space-to-tilde range.
            this.MinGlyphSize = 32;
            this.Charset = DefaultCharset;
        }

        /// <summary>
        /// Gets or sets min glyph size.
        /// </summary>
        public int MinGlyphSize { get; set; }

        /// <summary>
        /// Gets or sets the glyph characters charset in a MSDF format.
        /// </summary>
        public string Charset { get; set; }
    }
}
