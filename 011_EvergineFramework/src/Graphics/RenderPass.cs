/*
 * Base for one pass of a render path, identified by PassIndex; subclasses implement Render. The
 * protected RenderBatches helper prepares the draw context's batches for this pass, then records
 * them between BeginRenderPass and EndRenderPass. CheckBatch asks a batch's RenderUnit whether
 * this pass applies. Destroy runs only on an explicit Dispose and at most once, never from the
 * finalizer.
 */
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Represents a render pass of a render path.
    /// </summary>
    public abstract class RenderPass : System.IDisposable
    {
        private bool disposed;

        public string Name;
        public readonly int PassIndex;
        public readonly RenderPath RenderPath;

        /// <summary>
        /// Render the pass.
        /// </summary>
        /// <param name="drawContext">The <see cref="DrawContext" />.</param>
        /// <param name="commandBuffer">The <see cref="CommandBuffer"/>.</param>
        public abstract void Render(DrawContext drawContext, CommandBuffer commandBuffer);

        public RenderPass(string name, int passIndex, RenderPath renderPath)
        {
            this.Name = name;
            this.PassIndex = passIndex;
            this.RenderPath = renderPath;
        }

        ~RenderPass()
        {
            this.Dispose(false);
        }

        public virtual bool CheckBatch(DrawContext drawContext, ref RenderBatch batch)
        {
            // Requires the batch's RenderUnit to have been emitted; the answer depends on the draw
            // context and this pass index.
            return batch.RenderUnit.PassIsAvailable(drawContext, this.PassIndex);
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Destroy()
        {
        }

        protected void RenderBatches(DrawContext drawContext, CommandBuffer commandBuffer, ref RenderPassDescription renderPassDescription)
        {
            // Preparation is recorded before BeginRenderPass, so it stays outside the render pass.
            drawContext.PrepareBatchesForPass(this.PassIndex, commandBuffer);

            commandBuffer.BeginRenderPass(ref renderPassDescription);

            drawContext.RenderBatches(this.PassIndex, commandBuffer);

            commandBuffer.EndRenderPass();
        }

        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Destroy();
                }

                // Also set on the finalizer path, which makes any later Dispose call a no-op.
                this.disposed = true;
            }
        }
    }
}
