/*
 * Defines a vertex with position, normal and texture coordinate, plus the layout description
 * describing it to the pipeline.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Sequential layout keeps the fields in the same order as the VertexFormat elements.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TexCoord;

        /// <summary>
        /// Float3, Float3, Float2 add up to eight floats, 32 bytes per vertex.
        /// </summary>
        public static readonly LayoutDescription VertexFormat = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, 0))
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Normal, 0))
                                                                    .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.TexCoord, 0));

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 texCoord)
        {
            this.Position = position;
            this.Normal = normal;
            this.TexCoord = texCoord;
        }
    }
}
