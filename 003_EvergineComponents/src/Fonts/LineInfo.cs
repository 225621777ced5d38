using System.Collections.Generic;
using Evergine.Mathematics;

namespace Evergine.Components.Fonts
{
    /// <summary>
    /// A laid-out text line: its text, pen position, size (width and line height), horizontal
    /// alignment offset and glyphs.
    /// </summary>
    internal struct LineInfo
    {
        public string Text;
        public Vector2 Position;
        public Vector2 Size;
        public float AlignmentOffsetX;
        public List<GlyphRenderInfo> Glyphs;
    }
}
