/*
 * Draws the physics simulation's debug output through its own 3D line batch. The batch is created
 * on a dedicated render layer and registered with the render manager when the object is built.
 * Lines and circles from the simulation go straight to that batch, warnings go to trace output as
 * errors, and text requests are ignored. Destroy removes the batch from the render manager and
 * disposes it.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System.Diagnostics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Physics debug drawer 3d: to draw physic system.
    /// </summary>
    public class PhysicsDebugDraw3D : DisposableObject, ISimulationDebugDraw3D
    {
        private readonly RenderManager renderManager;
        private LineBatch3D lineBatch;

        private RenderLayerDescription renderLayer;

        public PhysicsDebugDraw3D(RenderManager renderManager)
        {
            this.renderManager = renderManager;

            // The layer uses no culling, opaque blending and the None depth-stencil state, and its
            // Order value of 30 ranks it against the other render layers.
            this.renderLayer = new RenderLayerDescription()
            {
                RenderState = new RenderStateDescription()
                {
                    RasterizerState = RasterizerStates.None,
                    BlendState = BlendStates.Opaque,
                    DepthStencilState = DepthStencilStates.None,
                },
                Order = 30,
            };

            this.lineBatch = new LineBatch3D(this.renderManager.GraphicsContext, this.renderLayer);

            this.renderManager.AddRenderObject(this.lineBatch);
        }

        public void Draw3dText(ref Vector3 location, string textString)
        {
            // Not Supported
        }

        public void DrawLine(ref Vector3 from, ref Vector3 to, ref Evergine.Common.Graphics.Color color)
        {
            this.lineBatch.DrawLine(ref from, ref to, ref color);
        }

        public void ReportErrorWarning(string warningString)
        {
            Trace.TraceError(warningString);
        }

        public void DrawCircle(float radius, ref Matrix4x4 transform, ref Evergine.Common.Graphics.Color color)
        {
            // Draw a circle
            Vector3 center = Vector3.Zero;
            // The circle is built around the origin, so the transform alone sets where it sits and
            // how it is turned.
            this.lineBatch.DrawCircle(ref center, radius, ref transform, ref color);
        }

        /// <inheritdoc/>
        protected override void Destroy()
        {
            // Removal is skipped when the render manager is no longer attached, but the batch is
            // disposed either way.
            if (this.renderManager.IsAttached)
            {
                this.renderManager.RemoveRenderObject(this.lineBatch);
            }

            this.lineBatch.Dispose();
            this.lineBatch = null;
        }
    }
}
