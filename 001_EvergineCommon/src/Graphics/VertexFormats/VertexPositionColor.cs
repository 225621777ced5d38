/*
 * Defines a packed vertex of a position and a colour, together with the layout that tells a
 * pipeline how to read it.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Field order must match VertexFormat: a Float3 position followed by a 4-byte colour.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        /// <summary>
        /// Elements follow field order, and Pack = 1 leaves no padding: the position takes bytes 0
        /// to 11 and the colour starts at byte 12. Changing a field needs the same change here.
        /// </summary>
        public static readonly LayoutDescription VertexFormat = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, 0))
                                                                    .Add(new ElementDescription(ElementFormat.UByte4Normalized, ElementSemanticType.Color, 0));

        public VertexPositionColor(Vector3 position, Color color)
        {
            this.Position = position;
            this.Color = color;
        }
    }
}
