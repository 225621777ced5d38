using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// SpriteInfo contains basic information to draw a Sprite with the SpriteBatch renderer.
    /// </summary>
    public class SpriteInfo : RenderObjectInfo
    {
        /// <summary>
        /// Gets or sets the texture that contains the sprite.
        /// </summary>
        public Texture SpriteTexture;

        /// <summary>
        /// Gets or sets the texture index to render if a textureArray is used.
        /// </summary>
        public int SliceIndex;

        /// <summary>
        /// Gets or sets the sampler state that will be used when drawing to clamp or wrap the texture.
        /// </summary>
        public SamplerState Sampler;

        /// <summary>
        /// Gets or sets the render layer where the sprite will be drawn.
        /// </summary>
        /// <value>The render layer.</value>
        public RenderLayerDescription RenderLayer;

        /// <summary>
        /// Gets the InputLayouts assigned.
        /// </summary>
        public override InputLayouts InputLayouts => null;

        /// <summary>
        /// Gets the primitive vertex topology.
        /// </summary>
        public override PrimitiveTopology PrimitiveTopology => PrimitiveTopology.TriangleList;

        /// <summary>
        /// Gets or sets the color factor that is going to be multiplied when drawing the sprite.
        /// </summary>
        public Color Color;

        /// <summary>
        /// Gets or sets the order bias used in a SpriteBatch render layer that uses Texture2UV sorting.
        /// </summary>
        public int SpriteOrderBias;

        /// <summary>
        /// Gets or sets the source rectangle.
        /// </summary>
        public RectangleF SourceRectangle;

        /// <summary>
        /// Gets the material.
        /// </summary>
        public override Material Material => null;

        /// <summary>
        /// Gets the type of the drawable.
        /// </summary>
        /// <value>The type of the drawable.</value>
        public override DrawableType DrawableType => DrawableType.Drawable2D;

        /// <summary>
        /// Gets or sets the origin position of the Sprite.
        /// </summary>
        public Vector2 Origin;

        /// <summary>
        /// Gets the flip modes that can be used to mirror the texture horizontally and vertically when rendered.
        /// </summary>
        public FlipMode FlipMode;

        /// <summary>
        /// Gets the RenderLayer render state order.
        /// </summary>
        public override int RenderStateOrder => this.RenderLayer.Order;

        /// <summary>
        /// Gets the sprite texture id.
        /// </summary>
        public override uint MaterialID => (uint)this.SpriteTexture.GetHashCode();

        /// <summary>
        /// Gets the InputLayout pointer ID.
        /// </summary>
        public override uint InputLayoutID => 0;

        /// <summary>
        /// Gets the RenderLayer sort mode.
        /// </summary>
        public override SortMode SortMode => this.RenderLayer.SortMode;

        /// <summary>
        /// Gets the SpriteOrderBias property.
        /// </summary>
        public override int OrderBias => this.SpriteOrderBias;

        /// <summary>
        /// Gets a value indicating whether this instance is ready to draw.
        /// </summary>
        public override bool IsReady
        {
            get
            {
                if (this.SpriteTexture == null)
                {
                    System.Diagnostics.Trace.TraceError("SpriteInfo is not ready to draw because its SpriteTexture is null");
                    // A missing texture or layer skips the sprite and logs an error instead of
                    // throwing.
                    return false;
                }

                if (this.RenderLayer == null)
                {
                    System.Diagnostics.Trace.TraceError("SpriteInfo is not ready to draw because its RenderLayerDescription is null");
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteInfo"/> class.
        /// </summary>
        public SpriteInfo()
        {
            this.transform = Matrix4x4.Identity;
            // The source rectangle is normalized from 0 to 1, so by default the whole texture is
            // used.
            this.SourceRectangle = new RectangleF(0, 0, 1, 1);
        }

        /// <summary>
        /// Collect minimal information to draw in this context.
        /// </summary>
        /// <param name="drawContext">Draw context.</param>
        public override void Collect(DrawContext drawContext)
        {
        }

        /// <summary>
        /// Destroys this SpriteInfo.
        /// </summary>
        protected override void Destroy()
        {
        }

        /// <summary>
        /// Refreshes the information of the bounding box associated to this renderobject.
        /// </summary>
        protected override void RefreshBoundingBox()
        {
            RectangleF spriteBound = this.SourceRectangle;
            // The source rectangle and origin are normalized, so they are scaled to texels. For
            // example, an origin of 0.5 on a 64-pixel-wide texture shifts X by -32.
            spriteBound.X = (spriteBound.X - this.Origin.X) * this.SpriteTexture.Description.Width;
            spriteBound.Y = (spriteBound.Y - this.Origin.Y) * this.SpriteTexture.Description.Height;
            spriteBound.Width = spriteBound.Width * this.SpriteTexture.Description.Width;
            spriteBound.Height = spriteBound.Height * this.SpriteTexture.Description.Height;

            BoundingBox worldBoundingBox = new BoundingBox()
            {
                Min = new Vector3(spriteBound.Left, spriteBound.Top, 0),
                Max = new Vector3(spriteBound.Right, spriteBound.Bottom, 0),
            };
            // The local rectangle is moved into world space using the sprite's transform.
            worldBoundingBox.Transform(ref this.transform);

            this.boundingBox = new BoundingBox?(worldBoundingBox);
        }
    }
}
