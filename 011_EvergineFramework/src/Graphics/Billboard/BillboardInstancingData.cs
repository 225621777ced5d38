namespace Evergine.Framework.Graphics.Billboard
{
    using Evergine.Common.Graphics;
    using Evergine.Mathematics;

    internal struct BillboardInstancingData
    {
        /// <summary>
        /// Each billboard instance gets one entry. Element order and formats must match the fields
        /// below, which lie in declaration order because structs default to sequential layout.
        /// </summary>
        public static readonly LayoutDescription VertexFormat = new LayoutDescription(VertexStepFunction.PerInstance)
            .Add(new ElementDescription(ElementFormat.Color, ElementSemanticType.Color))
            .Add(new ElementDescription(ElementFormat.Vector2, ElementSemanticType.TextureCoordinate, 0))
            .Add(new ElementDescription(ElementFormat.Vector2, ElementSemanticType.TextureCoordinate, 1))
            .Add(new ElementDescription(ElementFormat.Vector3, ElementSemanticType.TextureCoordinate, 2))
            .Add(new ElementDescription(ElementFormat.Vector2, ElementSemanticType.TextureCoordinate, 3))
            .Add(new ElementDescription(ElementFormat.Vector3, ElementSemanticType.TextureCoordinate, 4))
            .Add(new ElementDescription(ElementFormat.Vector3, ElementSemanticType.TextureCoordinate, 5));

        public Color Color;

        /// <summary>
        /// Origin through RightVector map to texture coordinates 0 to 5, in that order.
        /// </summary>
        public Vector2 Origin;

        public Vector2 FlipMode;

        public Vector3 Position;

        public Vector2 Scale;

        public Vector3 UpVector;

        public Vector3 RightVector;
    }
}
