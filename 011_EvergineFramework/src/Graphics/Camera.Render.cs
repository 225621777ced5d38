using System;
using System.Collections.Generic;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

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
        /// The views rendered at once (multiview), or null for the single camera view.
        /// </summary>
        private ViewProperties[] stereoViews;

        private enum StereoMatrix
        {
            View,
            Projection,
            ProjectionInverse,
            ViewProjection,
        }

        /// <summary>
        /// Gets the graphics presenter of the render manager.
        /// </summary>
        protected GraphicsPresenter graphicsPresenter => this.Managers?.RenderManager?.GraphicsPresenter;

        /// <summary>
        /// Renders one view per entry at once: each with its own pose and projection.
        /// </summary>
        /// <param name="views">The views; null goes back to the single camera view.</param>
        public void SetStereoProperties(ViewProperties[] views)
        {
            this.stereoViews = views;
            this.EyeCount = views?.Length ?? 1;
        }

        private Vector4[] GetStereoPositions()
        {
            var positions = new Vector4[this.stereoViews.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                var position = this.stereoViews[i].Pose.Position;
                positions[i] = new Vector4(position.X, position.Y, position.Z, 1f);
            }

            return positions;
        }

        private Matrix4x4[] GetStereoMatrices(StereoMatrix kind)
        {
            var matrices = new Matrix4x4[this.stereoViews.Length];
            for (int i = 0; i < matrices.Length; i++)
            {
                ref ViewProperties view = ref this.stereoViews[i];
                Matrix4x4 viewMatrix = Matrix4x4.Invert(Matrix4x4.CreateFromTR(view.Pose.Position, view.Pose.Orientation));
                switch (kind)
                {
                    case StereoMatrix.View:
                        matrices[i] = viewMatrix;
                        break;
                    case StereoMatrix.Projection:
                        matrices[i] = view.Projection;
                        break;
                    case StereoMatrix.ProjectionInverse:
                        matrices[i] = Matrix4x4.Invert(view.Projection);
                        break;
                    default:
                        matrices[i] = viewMatrix * view.Projection;
                        break;
                }
            }

            return matrices;
        }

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
