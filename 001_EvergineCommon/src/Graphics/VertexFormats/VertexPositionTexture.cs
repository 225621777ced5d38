/*
 * Defines a vertex with position and texture coordinate, plus its matching layout description.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics.VertexFormats
{
    /// <summary>
    /// Sequential layout keeps Position before TexCoord, as VertexFormat lists them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TexCoord;

        /// <summary>
        /// Float3 plus Float2 gives five floats, 20 bytes per vertex.
        /// </summary>
        public static readonly LayoutDescription VertexFormat = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
                                                                    .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, 0))
                                                                    .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.TexCoord, 0));

        public VertexPositionTexture(Vector3 position, Vector2 texCoord)
        {
            this.Position = position;
            this.TexCoord = texCoord;
        }
    }
}
