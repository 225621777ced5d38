/*
 * Presents a light as a draw context for shadow rendering. Camera-style queries such as view,
 * projection, frustum and position are answered from the Light and its transform, with one
 * multiview eye and one view per shadow cascade. Each frame, BeforeRender bails out when there is
 * no frame buffer and otherwise sets the projection flip from it. Render then collects, prepares
 * batches and hands control to the LightRenderPath. FilterObjects decides per object from its
 * shadow flag and its material's depth state.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// LightDrawContext class.
    /// </summary>
    public class LightDrawContext : DrawContext
    {
        public readonly Light Light;

        public override BoundingFrustum BoundingFrustum => Light.BoundingFrustum;

        public override ClearFlags ClearFlags => ClearFlags.Depth | ClearFlags.Stencil;

        public override ClearValue ClearValue => ClearValue.Default;

        /// <summary>
        /// Selects the active cascade; ViewIndex returns it, so it should stay within 0 to
        /// ViewCount - 1.
        /// </summary>
        public int CurrentCascadeIndex { get; set; }

        public override int ViewIndex => CurrentCascadeIndex;

        public override int ViewCount => Light.CascadeCount;

        /// <summary>
        /// Only assigned from outside; nothing in this class reads it.
        /// </summary>
        public int ShadowMapIndex { get; set; }

        public int ShadowProjectionIndex { get; set; }

        public override Matrix4x4 View => Light.View;

        public override Matrix4x4 Projection => Light.Projection;

        public override Matrix4x4 ViewProjection => Light.ViewProjection;

        public override Vector3 Position => Light.Transform.Position;

        public override int MultiviewEyeCount => 1;

        public override int MultiviewInstancingCount => 1;

        public override Matrix4x4 RenderProjection => this.Light.RenderProjection;

        public override Matrix4x4 RenderProjectionInverse => this.Light.RenderProjectionInverse;

        public override Matrix4x4 RenderViewProjectionInverse => this.Light.RenderViewProjectionInverse;

        public override Matrix4x4 RenderViewProjection => this.Light.RenderViewProjection;

        public override Matrix4x4 ViewProjectionInverse => Light.ViewProjectionInverse;

        public override Transform3D Transform => this.Light.Transform;

        /// <summary>
        /// Both inverses are computed with Matrix4x4.Invert on every read rather than taken from
        /// the light.
        /// </summary>
        public override Matrix4x4 ViewInverse => Matrix4x4.Invert(this.Light.View);

        public override Matrix4x4 ProjectionInverse => Matrix4x4.Invert(this.Light.Projection);

        // Near and far are read back from the light projection: the view depth of the NDC points
        // at depth 0 and 1.
        public override float NearPlane => System.Math.Abs(Vector3.TransformCoordinate(Vector3.Zero, this.ProjectionInverse).Z);

        public override float FarPlane => System.Math.Abs(Vector3.TransformCoordinate(Vector3.UnitZ, this.ProjectionInverse).Z);

        /// <summary>
        /// For a perspective projection, M22 is the cotangent of half the vertical angle, so 2 *
        /// atan(1 / M22) recovers that angle in radians; M22 = 1 gives 2 * atan(1), a 90 degree
        /// field of view.
        /// </summary>
        public override float FieldOfView => 2 * (float)System.Math.Atan(1 / this.Light.Projection.M22);

        /// <summary>
        /// Each multiview property allocates a new single-element array on every read, matching the
        /// eye count of 1.
        /// </summary>
        public override Matrix4x4[] MultiviewProjection => new[] { this.Projection };

        public override Matrix4x4[] MultiviewView => new[] { this.View };

        public override Matrix4x4[] MultiviewViewProjection => new[] { this.ViewProjection };

        public override Matrix4x4[] MultiviewProjectionInverse => new[] { this.ProjectionInverse };

        public override Vector4[] MultiviewPosition => new[] { new Vector4(this.Position.X, this.Position.Y, this.Position.Z, 1) };

        /// <summary>
        /// Initializes a new instance of the <see cref="LightDrawContext"/> class.
        /// </summary>
        /// <param name="renderPipeline">The render pipeline.</param>
        /// <param name="renderPath">The render path.</param>
        /// <param name="light">The light.</param>
        public LightDrawContext(RenderPipeline renderPipeline, LightRenderPath renderPath, Light light)
            : base(renderPipeline, renderPath)
        {
            // Light is assigned first because the DrawContextResources constructor reads
            // ViewCount, which reads Light.CascadeCount.
            this.Light = light;
            this.DrawContextResources = new DrawContextResources(this);

            this.RefreshAdditionalDirectives();
        }

        public override bool BeforeRender()
        {
            if (this.FrameBuffer == null)
            {
                return false;
            }

            // The flip flag is taken from the current frame buffer on every frame, before
            // BeforeCollect runs.
            this.EffectAutoParamSource.FlipYProjection = this.FrameBuffer.RequireFlipProjection;

            this.BeforeCollect();

            return true;
        }

        public override void Render(CommandBuffer commandBuffer)
        {
            // Collection and batch preparation both run before the render path is invoked.
            this.Collect();

            this.PrepareBatches(commandBuffer);

            this.RenderPath.Render(this, commandBuffer);
        }

        protected override void SetPerViewEngineParameters()
        {
        }

        public override bool FilterObjects(RenderObjectInfo renderObjectInfo)
        {
            // Objects without CastShadows return true at once, before their material is checked.
            if ((renderObjectInfo.RenderFlags & RenderFlags.CastShadows) == 0)
            {
                return true;
            }

            // Shadow casters must carry both a material and a layer description; if either is
            // missing, an exception is thrown.
            if (renderObjectInfo.Material == null)
            {
                throw new Exception("RenderObject needs an assigned material");
            }

            if (renderObjectInfo.Material.LayerDescription == null)
            {
                throw new Exception($"RenderObject with material {renderObjectInfo.MaterialID} needs an assigned renderLayer");
            }

            var depthState = renderObjectInfo.Material.LayerDescription.RenderState.DepthStencilState;
            // For a shadow caster, the result is true when depth testing is off or depth writes
            // are masked, and false when both are on.
            return !depthState.DepthEnable || !depthState.DepthWriteMask;
        }
    }
}
