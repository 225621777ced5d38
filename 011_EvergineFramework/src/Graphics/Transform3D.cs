using System;
using System.Collections.Generic;
using Evergine.Common.Attributes;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Position, orientation and scale of an entity, local to its parent's transform; the world
    /// values follow the chain of parent transforms.
    /// </summary>
    public class Transform3D : Component
    {
        /// <summary>
        /// The transform of the parent entity (null at the root).
        /// </summary>
        protected Transform3D parentTransform;

        /// <summary>
        /// The transforms of the child entities.
        /// </summary>
        protected List<Transform3D> childrenTransform = new List<Transform3D>();

        private Vector3 localPosition = Vector3.Zero;
        private Quaternion localOrientation = Quaternion.Identity;
        private Vector3 localScale = Vector3.One;
        private Matrix4x4 localTransform = Matrix4x4.Identity;
        private Matrix4x4 worldTransform = Matrix4x4.Identity;
        private Matrix4x4 worldInverseTransform = Matrix4x4.Identity;
        private Matrix4x4 preWorldTransform = Matrix4x4.Identity;
        private bool localDirty;
        private bool worldDirty;
        private bool worldInverseDirty;

        /// <summary>
        /// Occurs when the world transform changes (own or parent change).
        /// </summary>
        public event EventHandler TransformChanged;

        /// <summary>
        /// Occurs when the local transform changes.
        /// </summary>
        public event EventHandler LocalTransformChanged;

        /// <summary>
        /// Occurs when the position changes.
        /// </summary>
        public event EventHandler PositionChanged;

        /// <summary>
        /// Occurs when the orientation changes.
        /// </summary>
        public event EventHandler OrientationChanged;

        /// <summary>
        /// Occurs when the scale changes.
        /// </summary>
        public event EventHandler ScaleChanged;

        /// <summary>
        /// Gets a counter that grows on each change of the world transform.
        /// </summary>
        [IgnoreEvergine]
        public int UpdateCounter { get; private set; }

        /// <summary>
        /// Gets or sets the local position.
        /// </summary>
        public Vector3 LocalPosition
        {
            get => this.localPosition;
            set
            {
                this.localPosition = value;
                this.OnLocalChanged(true, false, false);
            }
        }

        /// <summary>
        /// Gets or sets the local orientation.
        /// </summary>
        public Quaternion LocalOrientation
        {
            get => this.localOrientation;
            set
            {
                this.localOrientation = value;
                this.OnLocalChanged(false, true, false);
            }
        }

        /// <summary>
        /// Gets or sets the local rotation as Euler angles (radians).
        /// </summary>
        [IgnoreEvergine]
        public Vector3 LocalRotation
        {
            get => Quaternion.ToEuler(this.localOrientation);
            set => this.LocalOrientation = Quaternion.CreateFromEuler(value);
        }

        /// <summary>
        /// Gets or sets the local scale.
        /// </summary>
        public Vector3 LocalScale
        {
            get => this.localScale;
            set
            {
                this.localScale = value;
                this.OnLocalChanged(false, false, true);
            }
        }

        /// <summary>
        /// Gets or sets the local transform matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 LocalTransform
        {
            get
            {
                if (this.localDirty)
                {
                    this.localTransform = Matrix4x4.CreateFromTRS(this.localPosition, this.localOrientation, this.localScale);
                    this.localDirty = false;
                }

                return this.localTransform;
            }

            set
            {
                this.localPosition = value.Translation;
                this.localOrientation = value.Orientation;
                this.localScale = value.Scale;
                this.OnLocalChanged(true, true, true);
            }
        }

        /// <summary>
        /// Gets or sets the world transform matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 WorldTransform
        {
            get
            {
                if (this.worldDirty)
                {
                    this.worldTransform = this.parentTransform != null ? this.LocalTransform * this.parentTransform.WorldTransform : this.LocalTransform;
                    this.worldDirty = false;
                }

                return this.worldTransform;
            }

            set
            {
                this.LocalTransform = this.parentTransform != null ? value * this.parentTransform.WorldInverseTransform : value;
            }
        }

        /// <summary>
        /// Gets the inverse of the world transform.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 WorldInverseTransform
        {
            get
            {
                if (this.worldInverseDirty || this.worldDirty)
                {
                    this.worldInverseTransform = Matrix4x4.Invert(this.WorldTransform);
                    this.worldInverseDirty = false;
                }

                return this.worldInverseTransform;
            }
        }

        /// <summary>
        /// Gets the world transform of the previous frame.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 PreWorldTransform => this.preWorldTransform;

        /// <summary>
        /// Gets or sets the world position.
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Position
        {
            get => this.WorldTransform.Translation;
            set => this.SetWorld(value, this.Orientation, this.Scale);
        }

        /// <summary>
        /// Gets or sets the world orientation.
        /// </summary>
        [IgnoreEvergine]
        public Quaternion Orientation
        {
            get => this.parentTransform != null ? this.WorldTransform.Orientation : this.localOrientation;
            set => this.SetWorld(this.Position, value, this.Scale);
        }

        /// <summary>
        /// Gets or sets the world rotation as Euler angles (radians).
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Rotation
        {
            get => Quaternion.ToEuler(this.Orientation);
            set => this.Orientation = Quaternion.CreateFromEuler(value);
        }

        /// <summary>
        /// Gets or sets the world scale.
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Scale
        {
            get => this.parentTransform != null ? this.WorldTransform.Scale : this.localScale;
            set => this.SetWorld(this.Position, this.Orientation, value);
        }

        /// <summary>
        /// Gets the world forward direction.
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Forward => Vector3.Transform(Vector3.Forward, this.Orientation);

        /// <summary>
        /// Gets the world backward direction.
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Backward => Vector3.Transform(Vector3.Backward, this.Orientation);

        /// <summary>
        /// Gets the world up direction.
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Up => Vector3.Transform(Vector3.Up, this.Orientation);

        /// <summary>
        /// Gets the world right direction.
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Right => Vector3.Transform(Vector3.Right, this.Orientation);

        /// <summary>
        /// Gets the world left direction.
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Left => Vector3.Transform(Vector3.Left, this.Orientation);

        /// <summary>
        /// Sets the local position, orientation and scale at once.
        /// </summary>
        /// <param name="position">The local position.</param>
        /// <param name="orientation">The local orientation.</param>
        /// <param name="scale">The local scale.</param>
        public void SetLocalTransform(ref Vector3 position, ref Quaternion orientation, ref Vector3 scale)
        {
            this.localPosition = position;
            this.localOrientation = orientation;
            this.localScale = scale;
            this.OnLocalChanged(true, true, true);
        }

        /// <summary>
        /// Turns the transform so that it looks at a world point.
        /// </summary>
        /// <param name="target">The world point.</param>
        /// <param name="up">The up vector.</param>
        /// <param name="forward">True to point Forward at the target, false to point Backward.</param>
        public void LookAt(Vector3 target, Vector3 up, bool forward = true)
        {
            var direction = target - this.Position;
            if (direction.LengthSquared() > 0)
            {
                this.Orientation = Quaternion.CreateFromLookAt(forward ? direction : -direction, up);
            }
        }

        /// <summary>
        /// Sets the local orientation from a direction.
        /// </summary>
        /// <param name="direction">The local direction to look along.</param>
        /// <param name="up">The up vector.</param>
        /// <param name="forward">True to point Forward along the direction, false to point Backward.</param>
        public void LocalLookAt(Vector3 direction, Vector3 up, bool forward = true)
        {
            if (direction.LengthSquared() > 0)
            {
                this.LocalOrientation = Quaternion.CreateFromLookAt(forward ? direction : -direction, up);
            }
        }

        /// <summary>
        /// Stores the current world transform as the previous frame's.
        /// </summary>
        public void UpdatedPreWorldMatrix()
        {
            this.preWorldTransform = this.WorldTransform;
        }

        /// <summary>
        /// Marks the cached matrices dirty.
        /// </summary>
        protected virtual void ResetDirtyFlags()
        {
            this.worldDirty = true;
            this.worldInverseDirty = true;
        }

        /// <summary>
        /// Links this transform to the transform of the owner's parent.
        /// </summary>
        internal void RefreshParentTransform()
        {
            var newParent = this.Owner?.Parent?.FindComponent<Transform3D>(false);
            if (newParent == this.parentTransform)
            {
                return;
            }

            this.parentTransform?.childrenTransform.Remove(this);
            this.parentTransform = newParent;
            newParent?.childrenTransform.Add(this);
            this.OnWorldChanged();
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            this.RefreshParentTransform();

            // Children attached before this transform link to it now.
            foreach (var child in this.Owner.ChildEntities)
            {
                foreach (var childTransform in child.FindComponents<Transform3D>(false))
                {
                    childTransform.RefreshParentTransform();
                }
            }

            this.preWorldTransform = this.WorldTransform;
            return base.OnAttached();
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            this.parentTransform?.childrenTransform.Remove(this);
            this.parentTransform = null;
            foreach (var child in this.childrenTransform.ToArray())
            {
                child.parentTransform = null;
                child.OnWorldChanged();
            }

            this.childrenTransform.Clear();
            this.OnWorldChanged();
            base.OnDetached();
        }

        private void SetWorld(Vector3 position, Quaternion orientation, Vector3 scale)
        {
            this.WorldTransform = Matrix4x4.CreateFromTRS(position, orientation, scale);
        }

        private void OnLocalChanged(bool position, bool orientation, bool scale)
        {
            this.localDirty = true;
            this.LocalTransformChanged?.Invoke(this, EventArgs.Empty);
            this.OnWorldChanged(position, orientation, scale);
        }

        private void OnWorldChanged(bool position = true, bool orientation = true, bool scale = true)
        {
            this.ResetDirtyFlags();
            this.UpdateCounter++;

            if (position)
            {
                this.PositionChanged?.Invoke(this, EventArgs.Empty);
            }

            if (orientation)
            {
                this.OrientationChanged?.Invoke(this, EventArgs.Empty);
            }

            if (scale)
            {
                this.ScaleChanged?.Invoke(this, EventArgs.Empty);
            }

            this.TransformChanged?.Invoke(this, EventArgs.Empty);

            foreach (var child in this.childrenTransform)
            {
                child.OnWorldChanged();
            }
        }
    }
}
