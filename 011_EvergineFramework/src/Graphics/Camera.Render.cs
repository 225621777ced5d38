using System;
using System.Collections.Generic;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// The render part of the camera: its display, render path, draw context and culling, and its
    /// registration with the render manager while it is active.
    /// </summary>
    public abstract partial class Camera
    {
        private CameraRenderPath renderPath;

        /// <summary>
        /// Occurs when the render path changes.
        /// </summary>
        public event EventHandler<RenderPath> OnRenderPathChanged;

        /// <summary>
        /// Gets or sets the render path; null uses the default path of the render pipeline.
        /// </summary>
        [IgnoreEvergine]
        public CameraRenderPath RenderPath
        {
            get => this.renderPath;
            set
            {
                if (this.renderPath != value)
                {
                    this.renderPath = value;
                    this.OnRenderPathChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the draw context the render pipeline made for this camera.
        /// </summary>
        [IgnoreEvergine]
        public CameraDrawContext DrawContext { get; set; }

        /// <summary>
        /// Gets or sets the culling system; null uses the render manager's.
        /// </summary>
        [IgnoreEvergine]
        public CullingSystem CullingSystem { get; set; }

        /// <summary>
        /// Gets the display this camera renders to.
        /// </summary>
        [IgnoreEvergine]
        public Display Display => this.Managers?.RenderManager is RenderManager renderManager && renderManager.IsAttached && renderManager.TryGetDisplay(this, out var display) ? display : null;

        /// <summary>
        /// Adds the effect directives this camera needs.
        /// </summary>
        /// <param name="directives">The directives.</param>
        public virtual void AddAdditionalDirectives(List<string> directives)
        {
        }

        /// <inheritdoc/>
        internal override void OnStateActivated()
        {
            var graphicsContext = this.Managers?.RenderManager?.GraphicsContext;
            if (graphicsContext != null)
            {
                this.IsClipDepthZeroToOne = graphicsContext.Capabilities.ClipDepth == ClipDepth.ZeroToOne;
                this.FlipYProjection = graphicsContext.Capabilities.FlipProjectionRequired;
                this.reverseZBuffer = graphicsContext.ReverseZBuffer;
                this.dirtyProjection = true;
            }

            this.Managers?.RenderManager?.AddCamera(this);
        }

        /// <inheritdoc/>
        internal override void OnStateDeactivated()
        {
            var renderManager = this.Managers?.RenderManager;
            if (renderManager?.IsAttached == true)
            {
                renderManager.RemoveCamera(this);
            }
        }

        partial void GetDisplayFrameBuffer(ref FrameBuffer frameBuffer)
        {
            frameBuffer = this.Display?.FrameBuffer;
        }
    }
}
