/*
 * Groups a font's atlas settings, metrics, glyph list and kerning pairs, and finds glyphs by code
 * point.
 */
namespace Evergine.Framework.Assets.AssetParts.Fonts
{
    public class MSDFSchema
    {
        public Atlas atlas { get; set; }

        public Metrics metrics { get; set; }

        public Glyph[] glyphs { get; set; }

        public Kerning[] kerning { get; set; }

        public Glyph GetGlyphByChar(int unicode)
        {
            // A linear scan that returns the first matching glyph or null when none matches; a
            // null glyphs array throws.
            for (int i = 0; i < this.glyphs.Length; i++)
            {
                if (this.glyphs[i].Unicode == unicode)
                {
                    return this.glyphs[i];
                }
            }

            return null;
        }
    }   
}
