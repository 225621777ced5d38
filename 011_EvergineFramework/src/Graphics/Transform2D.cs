using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Represents a 2D transform.
    /// </summary>
    public sealed class Transform2D : Transform3D
    {
        /// <summary>
        /// Rectangle, origin and flip mode are only stored and announced through their events;
        /// nothing in this class reads them to build the transform.
        /// </summary>
        private RectangleF rectangle;
        private Vector2 origin;
        private FlipMode flipMode;
        /// <summary>
        /// Opacity set on this transform alone; the effective value multiplies it by every 2D
        /// ancestor's opacity.
        /// </summary>
        private float localOpacity;
        /// <summary>
        /// Cached product of the ancestor opacities and localOpacity, valid only while
        /// hierarchyDirty is false.
        /// </summary>
        private float opacity;
        private Vector2 screenPosition;
        private TransformMode transformMode;
        /// <summary>
        /// Starts false, so a fresh transform reports an opacity of 0 until a dirty flag is raised
        /// by ResetDirtyFlags or by setting Opacity.
        /// </summary>
        private bool hierarchyDirty;

        /// <summary>
        /// Represents the transform mode
        /// </summary>
        public enum TransformMode
        {
            /// <summary>
            /// Standard transform mode
            /// </summary>
            Standard,

            /// <summary>
            /// Screen transform mode
            /// </summary>
            Screen
        }

        /// <summary>
        /// Gets or sets the rectangle changed event.
        /// </summary>
        public event EventHandler RectangleChanged;

        /// <summary>
        /// Gets or sets the origin changed event.
        /// </summary>
        public event EventHandler OriginChanged;

        /// <summary>
        /// Gets or sets the Flip's changed event.
        /// </summary>
        public event EventHandler FlipmodeChanged;

        /// <summary>
        /// Transform2D Constructor
        /// </summary>
        public Transform2D()
            : base()
        {
            this.flipMode = FlipMode.None;
            this.origin = Vector2.Zero;

            // Fully opaque by default, so a child adds nothing to its parent's opacity until
            // changed.
            this.localOpacity = 1.0f;
        }

        /// <summary>
        /// Gets or sets the transform mode.
        /// </summary>
        [RenderProperty(Tag = 1, CustomPropertyName = "Transform Mode", Tooltip = "Select between Standard or Screen mode")]
        public TransformMode TranformMode
        {
            get
            {
                return this.transformMode;
            }

            set
            {
                // The mode is only stored; changing it does not move the transform or raise any
                // event.
                if (this.transformMode != value)
                {
                    this.transformMode = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the local position.
        /// </summary>
        [RenderProperty(AttachToTag = 1, AttachToValue = TransformMode.Standard, CustomPropertyName = "Local Position", Tooltip = "The entity position in local space")]
        public Vector2 LocalPosition
        {
            get
            {
                return base.LocalPosition.ToVector2();
            }

            set
            {
                // Z of the 3D local position holds the draw order, so it is carried over to keep
                // the depth when only X and Y change.
                base.LocalPosition = value.ToVector3(this.LocalDrawOrder);
            }
        }

        /// <summary>
        /// Gets or sets the screen position.
        /// </summary>
        [RenderProperty(AttachToTag = 1, AttachToValue = TransformMode.Screen, CustomPropertyName = "Screen Position", Tooltip = "The screen position.")]
        public Vector2 ScreenPosition
        {
            get
            {
                return this.screenPosition;
            }

            set
            {
                // Only stored; the 3D position is not touched.
                this.screenPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets the local rotation in euler angles.
        /// </summary>
        [RenderProperty(typeof(FloatRadianToDegreeConverter), CustomPropertyName = "Local Rotation", Tooltip = "The local rotation expressed in its Roll euler angle.")]
        public float LocalRotation
        {
            get
            {
                return base.LocalRotation.Z;
            }

            set
            {
                // Only the Z (roll) angle is replaced, so any X or Y rotation set through the 3D
                // API is kept.
                var euler = base.LocalRotation;
                euler.Z = value;
                base.LocalRotation = euler;
            }
        }

        /// <summary>
        /// Gets or sets the local scale.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Local Scale", Tooltip = "The entity scale in local space")]
        public Vector2 LocalScale
        {
            get
            {
                return base.LocalScale.ToVector2();
            }
            set
            {
                // Z scale is read back and kept, so writing a 2D scale never resets depth scaling.
                var scale = base.LocalScale;
                scale.X = value.X;
                scale.Y = value.Y;
                base.LocalScale = scale;
            }
        }

        /// <summary>
        /// Gets the transform3D to convert from 2D to 3D spaces.
        /// </summary>
        [DontRenderProperty]
        public Transform3D Transform3D => this;

        /// <summary>
        /// Gets or sets the transformation opacity.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">opacity must be included into range [0, 1]</exception>
        public float Opacity
        {
            get
            {
                return this.localOpacity;
            }
            set
            {
                // Values outside [0, 1] throw before anything is stored, leaving the old opacity
                // and dirty state unchanged.
                if (value < 0.0f || value > 1.0f)
                {
                    throw new ArgumentOutOfRangeException("LocalOpacity must be included in [0, 1]");
                }

                this.localOpacity = value;

                // Marks this transform and its 2D descendants so their cached opacity is
                // recomputed on the next GlobalOpacity read.
                this.TurnDirty();
            }
        }

        /// <summary>
        /// Gets or sets origin of the sprite.
        /// </summary>
        [RenderProperty(Tooltip = "The origin (also known as pivot) from where the entity scales, rotates and translates. Its values are included in [0, 1] where (0, 0) indicates the top left corner. Such values are percentages where 1 means the 100% of the rectangle's width/height.")]
        public Vector2 Origin
        {
            get
            {
                return this.origin;
            }

            set
            {
                // The event fires only on a real change; assigning the same origin again is
                // silent.
                if (this.origin != value)
                {
                    this.origin = value;

                    if (this.OriginChanged != null)
                    {
                        this.OriginChanged(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the transformation rectangle.
        /// </summary>
        public RectangleF Rectangle
        {
            get
            {
                return this.rectangle;
            }

            set
            {
                // Unlike Origin and FlipMode, the event fires on every assignment, even when the
                // value is unchanged.
                this.rectangle = value;
                if (this.RectangleChanged != null)
                {
                    this.RectangleChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the draw order of the current sprite instance.
        /// </summary>
        [RenderProperty(CustomPropertyName = "Local Draw Order", Tooltip = "It's included in [0, 1] where 0 represents the closest position \n" +
                                                            "to the camera, and 1 the farthest. The draw order is also 'contained' in layers, so the order \n" +
                                                            "on these last ones act prior to this value (i.e. an instance with draw order 1 in GUI layer will be \n" +
                                                            " always drawn closer than another one with draw order 0 in Alpha, as GUI layer is before than Alpha one).")]
        public float LocalDrawOrder
        {
            get
            {
                return base.LocalPosition.Z;
            }
            set
            {
                // Draw order lives in local position Z; X and Y are kept.
                var position = base.LocalPosition;
                position.Z = value;
                base.LocalPosition = position;
            }
        }

        /// <summary>
        /// Gets or sets the apply flip mode for current sprite instance.
        /// </summary>
        [RenderProperty(Tooltip = "Flip mode " +
                                "(FlipHorizontally, FlipVertically)")]
        public FlipMode FlipMode
        {
            get
            {
                return this.flipMode;
            }
            set
            {
                if (this.flipMode != value)
                {
                    this.flipMode = value;

                    // The event fires only when the mode really changes.
                    this.FlipmodeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        #region Hierarchy

        /// <summary>
        /// Gets the opacity.
        /// </summary>
        [DontRenderProperty]
        public float GlobalOpacity
        {
            get
            {
                // Recomputed lazily here and not when opacity is set, so a chain of changes costs
                // one walk per read.
                this.UpdateOpacity();
                return this.opacity;
            }
        }

        #endregion

        #region Compatibility


        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public Vector2 Position
        {
            get
            {
                return base.Position.ToVector2();
            }
            set
            {
                // World Z is reused as the draw order, so setting the 2D position keeps the world
                // depth.
                base.Position = value.ToVector3(this.DrawOrder);
            }
        }

        /// <summary>
        /// Gets or sets the x position.
        /// </summary>
        /// <value>The x.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float X
        {
            get
            {
                return this.Position.X;
            }
            set
            {
                // Goes through the 3D position directly so Z (draw order) is left as it is.
                var pos = base.Position;
                pos.X = value;
                base.Position = pos;
            }
        }

        /// <summary>
        /// Gets or sets the y position.
        /// </summary>
        /// <value>The y.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float Y
        {
            get
            {
                return this.Position.Y;
            }
            set
            {
                var pos = base.Position;
                pos.Y = value;
                base.Position = pos;
            }
        }

        /// <summary>
        /// Gets or sets the local X position.
        /// </summary>
        /// <value>The x.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float LocalX
        {
            get
            {
                return this.LocalPosition.X;
            }
            set
            {
                var pos = base.LocalPosition;
                pos.X = value;
                base.LocalPosition = pos;
            }
        }

        /// <summary>
        /// Gets or sets the local Y position.
        /// </summary>
        /// <value>The y.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float LocalY
        {
            get
            {
                return this.LocalPosition.Y;
            }
            set
            {
                var pos = base.LocalPosition;
                pos.Y = value;
                base.LocalPosition = pos;
            }
        }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>The scale.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public Vector2 Scale
        {
            get
            {
                return base.Scale.ToVector2();
            }

            set
            {
                // Keeps the world Z scale while replacing X and Y.
                base.Scale = value.ToVector3(base.Scale.Z);
            }
        }

        /// <summary>
        /// Gets or sets the X scale.
        /// </summary>
        /// <value>The x scale.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float XScale
        {
            get
            {
                return this.Scale.X;
            }

            set
            {
                var scale = base.Scale;
                scale.X = value;
                base.Scale = scale;
            }
        }

        /// <summary>
        /// Gets or sets the Y scale.
        /// </summary>
        /// <value>The y scale.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float YScale
        {
            get
            {
                return this.Scale.Y;
            }

            set
            {
                var scale = base.Scale;
                scale.Y = value;
                base.Scale = scale;
            }
        }

        /// <summary>
        /// Gets or sets the local scale X factor.
        /// </summary>
        /// <value>The x scale.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float LocalXScale
        {
            get
            {
                return this.LocalScale.X;
            }

            set
            {
                var scale = base.LocalScale;
                scale.X = value;
                base.LocalScale = scale;
            }
        }

        /// <summary>
        /// Gets or sets the local scale Y factor.
        /// </summary>
        /// <value>The Y scale.</value>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float LocalYScale
        {
            get
            {
                return this.LocalScale.Y;
            }

            set
            {
                var scale = base.LocalScale;
                scale.Y = value;
                base.LocalScale = scale;
            }
        }


        /// <summary>
        /// Gets or sets the rotation.
        /// </summary>
        /// <value>The rotation.</value>
        [DontRenderProperty]
        public float Rotation
        {
            get
            {
                return base.Rotation.Z;
            }

            set
            {
                // Only the world roll (Z) is replaced; the other Euler angles stay.
                var pitchEuler = base.Rotation;
                pitchEuler.Z = value;
                base.Rotation = pitchEuler;
            }
        }

        /// <summary>
        /// Gets or sets the entity's depth-index.
        /// </summary>
        [DontRenderProperty]
        public float DrawOrder
        {
            get
            {
                // World-space counterpart of LocalDrawOrder: the Z of the world position.
                return base.Position.Z;
            }
            set
            {
                var temp = base.Position;
                temp.Z = value;
                base.Position = temp;
            }
        }

        #endregion

        /// <summary>
        /// Resets the dirty flags.
        /// </summary>
        protected override void ResetDirtyFlags()
        {
            base.ResetDirtyFlags();

            // Any base dirty reset also invalidates the cached opacity, since a new parent may
            // carry a different opacity.
            this.hierarchyDirty = true;
        }

        /// <summary>
        /// Updates the opacity.
        /// </summary>
        private void UpdateOpacity()
        {
            if (this.hierarchyDirty)
            {
                // Only 2D parents add to opacity; a 3D or missing parent makes local opacity the
                // global value.
                if (this.parentTransform is Transform2D parent2D)
                {
                    // The parent is refreshed first so its cached value is current before it is
                    // multiplied in; the recursion climbs as far as the dirty ancestors go.
                    if (parent2D.hierarchyDirty)
                    {
                        parent2D.UpdateOpacity();
                    }

                    // For example, a parent at 0.5 and local 0.8 give 0.4.
                    this.opacity = parent2D.opacity * this.localOpacity;
                }
                else
                {
                    this.opacity = this.localOpacity;
                }

                this.hierarchyDirty = false;
            }
        }

        /// <summary>
        /// Turns the dirty.
        /// </summary>
        private void TurnDirty()
        {
            // Stopping at an already dirty node assumes its 2D descendants were marked with it,
            // which keeps repeated sets from walking the whole subtree again.
            if (!this.hierarchyDirty)
            {
                this.hierarchyDirty = true;

                if (this.childrenTransform != null)
                {
                    foreach (var child in this.childrenTransform)
                    {
                        // Non-2D children are skipped, so 2D nodes below a 3D child are not marked
                        // through this path.
                        if (child is Transform2D child2D)
                        {
                            child2D.TurnDirty();
                        }
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            base.OnAttached();
            return true;
        }
    }
}
