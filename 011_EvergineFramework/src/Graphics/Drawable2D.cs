using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Common.Helpers;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// This is the base class for drawables rendered by 2D cameras; its layer link is registered as
    /// a loadable dependency.
    /// </summary>
    public abstract class Drawable2D : Drawable
    {
        /// <summary>
        /// A small value to allow small offsets over a Z position
        /// </summary>
        protected const float Delta = 0.001f;

        /// <summary>
        /// Default alpha debug.
        /// </summary>
        protected const float DebugAlpha = 0.2f;

        /// <summary>
        /// The assigned layer
        /// </summary>
        private readonly Evergine.Common.LoadableDependencyLink<RenderLayerDescription> layer;

        /// <summary>
        /// Assigned transform
        /// </summary>
        [BindComponent]
        public Transform2D Transform2D;

        /// <inheritdoc />
        internal override DrawableType InternalDrawableType => DrawableType.Drawable2D;

        /// <summary>
        /// Gets or sets the layer associated to this sprite renderer.
        /// </summary>
        public virtual RenderLayerDescription Layer
        {
            get
            {
                return this.layer.Value;
            }

            set
            {
                this.layer.Value = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Drawable2D" /> class.
        /// </summary>
        public Drawable2D()
        {
            // The link is registered under the property name so the dependency system can resolve
            // and reload the layer asset.
            this.layer = Common.Dependencies.LoadableDependenciesManager.RegisterPropertyDependencyLink<RenderLayerDescription>(this, nameof(this.Layer));
        }

        /// <inheritdoc/>
        protected override void DrawDebugLines()
        {
        }
    }
}
