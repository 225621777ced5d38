/*
 * Defines a vertex with position, normal, tangent and texture coordinate, plus the matching layout
 * description the graphics pipeline uses to read it.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Sequential layout keeps fields in declaration order, matching the element order in
    /// VertexFormat.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionNormalTangentTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Tangent;
        public Vector2 TexCoord;

        /// <summary>
        /// Elements are Float3, Float3, Float3, Float2 with semantic index 0: eleven floats, 44
        /// bytes per vertex. Reordering fields or elements breaks that match.
        /// </summary>
        public static readonly LayoutDescription VertexFormat = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, 0))
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Normal, 0))
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Tangent, 0))
                                                                    .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.TexCoord, 0));

        public VertexPositionNormalTangentTexture(Vector3 position, Vector3 normal, Vector3 tangent, Vector2 texCoord)
        {
            this.Position = position;
            this.Normal = normal;
            this.Tangent = tangent;
            this.TexCoord = texCoord;
        }
    }
}
