using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Copies the intermediate frame buffer of the registered camera draw contexts into their final
    /// frame buffer once the passes have been rendered.
    /// </summary>
    public class RenderToFrameBuffer : IDisposable
    {
        private readonly GraphicsContext graphicsContext;
        private readonly HashSet<CameraDrawContext> drawContexts = new HashSet<CameraDrawContext>();

        public RenderToFrameBuffer(GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        /// <summary>
        /// Registers a draw context whose frame buffer has been processed.
        /// </summary>
        public void AddDrawContext(CameraDrawContext drawContext)
        {
            if (drawContext != null)
            {
                this.drawContexts.Add(drawContext);
            }
        }

        /// <summary>
        /// Stops copying for a draw context.
        /// </summary>
        public void RemoveDrawContext(CameraDrawContext drawContext)
        {
            this.drawContexts.Remove(drawContext);
        }

        /// <summary>
        /// Copies the intermediate color target into the final frame buffer when the context renders
        /// into an intermediate buffer and no super resolution has written the final one.
        /// </summary>
        public void Transfer(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            if (!(drawContext is CameraDrawContext cameraDrawContext) || !this.drawContexts.Contains(cameraDrawContext))
            {
                return;
            }

            FrameBuffer target = cameraDrawContext.FrameBuffer;
            FrameBuffer source = cameraDrawContext.HighResolutionIntermediateFrameBuffer;
            if (target == null || source == null || !target.IntermediateBufferAssociated || cameraDrawContext.SuperResolutionEnabled)
            {
                return;
            }

            commandBuffer.BeginDebugMarker("RenderToFrameBuffer");
            commandBuffer.CopyTextureDataTo(source.ColorTargets[0].Texture, target.ColorTargets[0].Texture);
            commandBuffer.EndDebugMarker();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.drawContexts.Clear();
        }
    }
}
