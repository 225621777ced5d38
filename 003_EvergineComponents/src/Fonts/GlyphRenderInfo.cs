using Evergine.Framework.Assets.AssetParts.Fonts;
using Evergine.Mathematics;

namespace Evergine.Components.Fonts
{
    /// <summary>
    /// A laid-out glyph: the character, its atlas glyph and its pen position relative to the
    /// start of its line.
    /// </summary>
    internal struct GlyphRenderInfo
    {
        public char Character;
        public Vector2 Position;
        public Glyph Glyph;
    }
}
