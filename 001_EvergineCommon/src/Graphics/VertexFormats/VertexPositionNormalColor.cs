/*
 * Defines a packed vertex of a position, a normal and a colour, together with the layout that
 * tells a pipeline how to read it.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Field order must match VertexFormat: a Float3 position, a Float3 normal and a 4-byte colour.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionNormalColor
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Color Color;

        /// <summary>
        /// Elements follow field order, and Pack = 1 leaves no padding: position at bytes 0 to 11,
        /// normal at 12 to 23, colour from byte 24. Adding, removing or reordering a field needs
        /// the same change here.
        /// </summary>
        public static readonly LayoutDescription VertexFormat = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, 0))
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Normal, 0))
                                                                    .Add(new ElementDescription(ElementFormat.UByte4Normalized, ElementSemanticType.Color, 0));

        public VertexPositionNormalColor(Vector3 position, Vector3 normal, Color color)
        {
            this.Position = position;
            this.Normal = normal;
            this.Color = color;
        }
    }
}
