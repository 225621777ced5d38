/*
 * Describes the per-instance data for billboards: a vertex layout that advances once per instance,
 * and a struct whose fields match its elements. The fields follow the same order and sizes as the
 * layout entries, so reordering one without the other would misalign what the shader reads.
 */
namespace Evergine.Framework.Graphics.Billboard
{
    using Evergine.Common.Graphics;
    using Evergine.Mathematics;

    internal struct BillboardInstancingData
    {
        /// <summary>
        /// Color is packed as four normalized bytes. Texture coordinate slots 0 to 5 then carry
        /// origin, flip mode, position, scale, up vector and right vector.
        /// </summary>
        public static readonly LayoutDescription VertexFormat = new LayoutDescription(VertexStepFunction.PerInstanceData)
            .Add(new ElementDescription(ElementFormat.UByte4Normalized, ElementSemanticType.Color))
            .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.TexCoord, 0))
            .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.TexCoord, 1))
            .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.TexCoord, 2))
            .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.TexCoord, 3))
            .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.TexCoord, 4))
            .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.TexCoord, 5));

        public Color Color;

        public Vector2 Origin;

        public Vector2 FlipMode;

        public Vector3 Position;

        public Vector2 Scale;

        public Vector3 UpVector;

        public Vector3 RightVector;
    }
}
