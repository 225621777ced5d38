/*
 * Describes a textured billboard for rendering: its texture, layer, sampler, tint, order bias,
 * origin, flip, billboard type and rotation. The render-state properties come from the render
 * layer and texture. The billboard can draw only once both a layer and a texture are set. Its
 * bounds are a flat square transformed into world space.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System.Diagnostics;

namespace Evergine.Framework.Graphics
{
    public class BillboardInfo : RenderObjectInfo
    {
        public Texture Texture;
        public RenderLayerDescription RenderLayer;
        public SamplerState Sampler;

        public Color TintColor;

        public int BillboardOrderBias;

        public Vector2 Origin;
        public FlipMode FlipMode;
        public BillboardType BillboardType;
        public float Rotation;

        public override InputLayouts InputLayouts => null;
        public override PrimitiveTopology PrimitiveTopology => PrimitiveTopology.TriangleList;
        public override Material Material => null;
        public override int RenderStateOrder => this.RenderLayer.Order;
        /// <summary>
        /// Uses the texture's hash, so billboards that share a texture get the same material ID.
        /// </summary>
        public override uint MaterialID => (uint)this.Texture.GetHashCode();
        public override uint InputLayoutID => 0;
        public override SortMode SortMode => this.RenderLayer.SortMode;
        public override int OrderBias => this.BillboardOrderBias;

        public override bool IsReady
        {
            get
            {
                // The layer is checked before the texture, so only the first missing one is logged
                // each time readiness is checked.
                if (this.RenderLayer == null)
                {
                    Trace.TraceError($"{nameof(BillboardInfo)} is not ready to draw because its renderLayer is null");
                    return false;
                }

                if (this.Texture == null)
                {
                    Trace.TraceError($"{nameof(BillboardInfo)} is not ready to draw because its texture is null");
                    return false;
                }

                return true;
            }
        }

        public BillboardInfo()
        {
            // White tint leaves the texture colours unchanged until a caller sets another tint.
            this.TintColor = Color.White;
        }

        public override void Collect(DrawContext drawContext)
        {
        }

        protected override void Destroy()
        {
        }

        protected override void RefreshBoundingBox()
        {
            // A square from -1 to 1 in X and Y with zero depth, moved into world space by the
            // object's transform.
            var bb = new BoundingBox(new Vector3(-1, -1, 0), new Vector3(1, 1, 0));
            bb.Transform(ref this.transform);
            this.boundingBox = bb;
        }
    }
}
