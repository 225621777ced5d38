/*
 * Four float edges of a glyph's atlas rectangle, read and written by Glyph only when present.
 */
namespace Evergine.Framework.Assets.AssetParts.Fonts
{
    public class Atlasbounds
    {
        public float left { get; set; }

        public float bottom { get; set; }

        public float right { get; set; }

        public float top { get; set; }
    }      
}
