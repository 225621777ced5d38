/*
 * Describes the per-sprite record that SpriteMeshProcessor writes into native memory and uploads
 * as a per-instance vertex stream. The static layout gives the shader's view of the same bytes.
 * Its elements follow the field order: Color, then SourceRectangle as TexCoord0, Origin and Effect
 * together as TexCoord1, the four matrix rows as TexCoord2 to TexCoord5, and TextureSize with
 * SliceIndex as TexCoord6.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Sprite
{
    internal struct SpriteInstancingData
    {
        /// <summary>
        /// The staging memory is sized and stepped with Unsafe.SizeOf of this struct, while uploads
        /// and buffer offsets use this layout's Stride, so both must stay equal when fields or
        /// elements change.
        /// </summary>
        public static readonly LayoutDescription VertexFormat;

        public Color Color;
        public RectangleF SourceRectangle;
        public Vector2 Origin;
        public Vector2 Effect;
        public Matrix4x4 SpriteTransform;
        public Vector2 TextureSize;
        public float SliceIndex;

        static SpriteInstancingData()
        {
            // Per-instance stepping makes each record apply to a whole quad rather than to each of
            // its four vertices.
            VertexFormat = new LayoutDescription(VertexStepFunction.PerInstanceData, 1)
                .Add(new ElementDescription(
                    ElementFormat.UByte4Normalized,
                    ElementSemanticType.Color))
                .Add(new ElementDescription(
                    ElementFormat.Float4,
                    ElementSemanticType.TexCoord,
                    0))
                .Add(new ElementDescription(
                    ElementFormat.Float4,
                    ElementSemanticType.TexCoord,
                    1))
                .Add(new ElementDescription(
                    ElementFormat.Float4,
                    ElementSemanticType.TexCoord,
                    2))
                .Add(new ElementDescription(
                    ElementFormat.Float4,
                    ElementSemanticType.TexCoord,
                    3))
                .Add(new ElementDescription(
                    ElementFormat.Float4,
                    ElementSemanticType.TexCoord,
                    4))
                .Add(new ElementDescription(
                    ElementFormat.Float4,
                    ElementSemanticType.TexCoord,
                    5))
                .Add(new ElementDescription(
                    ElementFormat.Float3,
                    ElementSemanticType.TexCoord,
                    6));
        }
    }
}
