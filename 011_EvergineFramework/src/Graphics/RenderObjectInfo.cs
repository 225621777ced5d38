using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Per-object render state: transforms, bounds, sort key and culling settings, with lazy
    /// refresh of the derived values.
    /// </summary>
    public abstract class RenderObjectInfo : BaseROI
    {
        public enum CullingTypes
        {
            CameraFrustum = 0,
            ObjectContained = 1,
            None = 2,

            // Names the callers use for the two kinds above.
            ObjectIntersected = CameraFrustum,
            Position = ObjectContained,
        }

        /// <summary>
        /// Both flags start true so the first read computes the bounding box and the sort key.
        /// </summary>
        protected bool isBoundingBoxDirty = true;
        protected bool isSortKeyDirty = true;
        private ulong sortKey;
        private bool flipWinding;
        protected BoundingBox? boundingBox;

        internal Matrix4x4 transform;
        internal Matrix4x4 preTransform;

        internal RenderFeature RenderFeature;

        public CullingTypes CullingType;

        public Drawable Drawable;

        public bool IsEnabled;

        /// <summary>
        /// Different values can be assigned to tag. They are inherited from model analyzer.
        /// </summary>
        public string Tag;

        /// <summary>
        /// Render flags.
        /// </summary>
        public RenderFlags RenderFlags;

        public bool IsCullingEnabled;

        /// <summary>
        /// Gets the kind of drawable this object belongs to.
        /// </summary>
        public virtual DrawableType DrawableType => DrawableType.Drawable3D;

        /// <summary>
        /// Gets the material.
        /// </summary>
        /// <value>
        /// The material.
        /// </value>
        public abstract Material Material { get; }

        /// <summary>
        /// Gets the input layouts.
        /// </summary>
        /// <value>
        /// The input layouts.
        /// </value>
        public abstract InputLayouts InputLayouts { get; }

        /// <summary>
        /// Gets or sets a value indicating whether all meshes are flip winding.
        /// </summary>
        public bool FlipWinding
        {
            get => this.flipWinding;
            set
            {
                // Winding is part of the sort key, so a change marks the key dirty; setting the
                // same value costs nothing.
                if (this.flipWinding != value)
                {
                    this.flipWinding = value;
                    this.MakeDirty();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is sort key dirty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this is sort key dirty; otherwise, <c>false</c>.
        /// </value>
        public bool IsSortKeyDirty => this.isSortKeyDirty;

        /// <summary>
        /// Gets the primitive topology.
        /// </summary>
        /// <value>
        /// The primitive topology.
        /// </value>
        public abstract PrimitiveTopology PrimitiveTopology { get; }

        /// <summary>
        /// Gets if the render unit is active: enabled and ready to draw (an object that is not
        /// ready, e.g. a mesh without material, is skipped).
        /// </summary>
        /// <value>
        /// The is active.
        /// </value>
        public virtual bool IsActive => this.IsEnabled && this.IsReady;

        /// <summary>
        /// Determines whether this instance is ready.
        /// </summary>
        /// <returns>
        /// true if it is ready
        /// </returns>
        public abstract bool IsReady { get; }

        /// <summary>
        /// Gets the order value that indicates how fast should be changed the internal render state.
        /// </summary>
        /// <returns>
        /// The order value.
        /// </returns>
        public abstract int RenderStateOrder { get; }

        /// <summary>
        /// Gets a rendering order bias, bias is added to z-order of
        /// transparent geometry after this geometry depth have been calculated.
        /// </summary>
        /// <returns>
        /// The bias value.
        /// </returns>
        public abstract int OrderBias { get; }

        /// <summary>
        /// Gets an identifier of the material.
        /// </summary>
        /// <returns>An identifier of the shader.</returns>
        public abstract uint MaterialID { get; }

        /// <summary>
        /// Gets an identifier of the Input Layout mask.
        /// </summary>
        /// <returns>An identifier of the Input Layout mask.</returns>
        public abstract uint InputLayoutID { get; }

        /// <summary>
        /// Gets the sort mode.
        /// </summary>
        /// <value>
        /// The sort mode.
        /// </value>
        public abstract SortMode SortMode { get; }

        /// <summary>
        /// Gets or sets the sort key.
        /// </summary>
        /// <value>
        /// The sort key.
        /// </value>
        public ulong SortKey
        {
            get => this.sortKey;
            set
            {
                // Assigning a key clears the dirty flag, so whoever computes the key must store it
                // through this setter.
                this.sortKey = value;
                this.isSortKeyDirty = false;
            }
        }

        /// <summary>
        /// Gets or sets the transform.
        /// </summary>
        /// <value>
        /// The transform.
        /// </value>
        public Matrix4x4 Transform
        {
            get => this.transform;
            set
            {
                // Bounds are only invalidated on a real change, so setting the same matrix every
                // frame does no refresh.
                if (!this.transform.Equals(ref value))
                {
                    this.transform = value;
                    this.isBoundingBoxDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the pre-transform. This transform is applied after first transform.
        /// </summary>
        /// <value>
        /// The pre-transform.
        /// </value>
        public Matrix4x4 PreTransform
        {
            get => this.preTransform;
            set
            {
                // Changing the pre-transform marks the bounding box dirty, so bounds follow
                // both transforms.
                if (!this.preTransform.Equals(ref value))
                {
                    this.preTransform = value;
                    this.isBoundingBoxDirty = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the bounding box.
        /// </summary>
        /// <value>
        /// The bounding box.
        /// </value>
        public BoundingBox? BoundingBox
        {
            get
            {
                // Refresh is deferred to the first read after a transform change; the result may
                // still be null if the subclass sets no box.
                if (this.isBoundingBoxDirty)
                {
                    this.RefreshBoundingBox();
                    this.isBoundingBoxDirty = false;
                }

                return this.boundingBox;
            }
        }

        public RenderObjectInfo()
        {
            this.IsEnabled = true;
            this.IsCullingEnabled = true;

            // Goes through the setter, but the default matrix is all zeros, so this marks the
            // bounding box dirty as well.
            this.Transform = Matrix4x4.Identity;
            this.PreTransform = Matrix4x4.Identity;

            this.CullingType = CullingTypes.CameraFrustum;
        }

        /// <summary>
        /// The base class only dirties the sort key; subclasses may invalidate more.
        /// </summary>
        public virtual void MakeDirty()
        {
            this.isSortKeyDirty = true;
        }

        /// <summary>
        /// Tolerant version of the Transform setter: changes within maxRelativeError are ignored,
        /// avoiding bounds refreshes caused by float noise.
        /// </summary>
        public void SetTransform(ref Matrix4x4 transform, float maxRelativeError = 5.9604645E-06f)
        {
            if (!this.transform.Equals(ref transform, maxRelativeError))
            {
                this.transform = transform;
                this.isBoundingBoxDirty = true;
            }
        }

        /// <summary>
        /// Refreshes the bounding box.
        /// </summary>
        protected abstract void RefreshBoundingBox();

        public abstract void Collect(DrawContext drawContext);
    }
}
