using System;
using Evergine.Common.Attributes;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// A component drawn every frame, by each camera, while it is active: it registers with the
    /// render manager of its scene.
    /// </summary>
    public abstract class Drawable : Component
    {
        /// <summary>
        /// The transform of the owner.
        /// </summary>
        [BindComponent(isExactType: false)]
        public Transform3D Transform;

        /// <summary>
        /// Gets or sets a value indicating whether the render objects of this drawable are culled.
        /// </summary>
        public bool IsCullingEnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the bounding box is drawn as debug lines.
        /// </summary>
        public bool DebugBoundingbox { get; set; }

        /// <summary>
        /// Gets or sets the order bias of the render objects.
        /// </summary>
        public int OrderBias { get; set; }

        /// <summary>
        /// Gets the bounding box, when known.
        /// </summary>
        [IgnoreEvergine]
        public virtual BoundingBox? BoundingBox => null;

        /// <summary>
        /// Gets the render manager of the scene.
        /// </summary>
        [IgnoreEvergine]
        public RenderManager RenderManager => this.Managers?.RenderManager;

        /// <summary>
        /// Gets the drawable type.
        /// </summary>
        internal virtual DrawableType InternalDrawableType => DrawableType.Drawable3D;

        /// <summary>
        /// Draws this drawable.
        /// </summary>
        /// <param name="drawContext">The draw context.</param>
        public abstract void Draw(DrawContext drawContext);

        /// <summary>
        /// Stores the current world transform as the previous frame's.
        /// </summary>
        public virtual void UpdatePreWorldMatrix()
        {
            this.Transform?.UpdatedPreWorldMatrix();
        }

        /// <summary>
        /// Draws this drawable, and its debug lines when the render manager asks for them.
        /// </summary>
        /// <param name="drawContext">The draw context.</param>
        internal void BaseDraw(DrawContext drawContext)
        {
            try
            {
                this.Draw(drawContext);

                if (this.RenderManager?.DebugLines == true)
                {
                    this.DrawDebugLines();
                }
            }
            catch (Exception ex) when (!this.CaptureComponentException(ex))
            {
            }
        }

        /// <summary>
        /// Draws the debug lines.
        /// </summary>
        protected abstract void DrawDebugLines();

        /// <inheritdoc/>
        internal override void OnStateActivated()
        {
            this.RenderManager?.AddDrawable(this);
        }

        /// <inheritdoc/>
        internal override void OnStateDeactivated()
        {
            if (this.RenderManager?.IsAttached == true)
            {
                this.RenderManager.RemoveDrawable(this);
            }
        }
    }
}
