using System;
using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// A class to represent a 3D character controller.
    /// </summary>
    public sealed class CharacterController3D : PhysicBody3D<IGhostBody3D, GhostBodyDef3D>
    {
        /// <summary>
        /// Null until OnAttached. Until then, the property setters store values only in fields.
        /// </summary>
        private ICharacterController3D characterController;
        /// <summary>
        /// Set so that the first Update stops Transform3D edits from being pushed to the body.
        /// After that, the body drives the transform.
        /// </summary>
        private bool firstUpdate;
        private float stepHeight;
        private float fallSpeed;
        private float jumpSpeed;
        private float gravity;
        private float maxSlope;

        /// <summary>
        /// Gets or sets the step height: maximum higher step to go on account.
        /// </summary>
        public float StepHeight
        {
            get => this.stepHeight;

            set
            {
                this.stepHeight = value;
                if (this.characterController != null)
                {
                    this.characterController.StepHeight = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the fall speed.
        /// </summary>
        public float FallSpeed
        {
            get => this.fallSpeed;

            set
            {
                this.fallSpeed = value;
                if (this.characterController != null)
                {
                    this.characterController.FallSpeed = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the jump speed.
        /// </summary>
        public float JumpSpeed
        {
            get => this.jumpSpeed;

            set
            {
                this.jumpSpeed = value;
                if (this.characterController != null)
                {
                    this.characterController.JumpSpeed = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the apply gravity.
        /// </summary>
        public float Gravity
        {
            get => this.gravity;

            set
            {
                this.gravity = value;
                if (this.characterController != null)
                {
                    this.characterController.Gravity = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the character is on floor.
        /// </summary>
        public bool OnGround => (this.characterController != null) && this.characterController.OnGround;

        /// <summary>
        /// Gets or sets the max slope (in radians) that the controller can climb.
        /// </summary>
        [RenderProperty(typeof(FloatRadianToDegreeConverter))]
        public float MaxSlope
        {
            get => this.maxSlope;
            set
            {
                this.maxSlope = value;
                if (this.characterController != null)
                {
                    this.characterController.MaxSlope = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CharacterController3D"/> class.
        /// </summary>
        public CharacterController3D()
        {
            // The ghost body is a sensor, so it reports contacts without a collision response.
            // Movement comes from the controller.
            this.IsSensor = true;
            this.firstUpdate = true;

            this.stepHeight = 0.2f;
            this.maxSlope = MathHelper.ToRadians(45.0f);
            this.jumpSpeed = 10f;
            // The default gravity is three times 9.8, which is 29.4.
            this.gravity = 9.8f * 3f;
            this.fallSpeed = 55f;
        }

        /// <summary>
        /// Jumps the character controller in the current up direction with JumpSpeed.
        /// </summary>
        public void Jump()
        {
            this.characterController?.Jump();
        }

        /// <summary>
        /// Jumps the character controller in a given direction with JumpSpeed.
        /// </summary>
        /// <param name="jumpDirection">The jump direction.</param>
        public void Jump(Vector3 jumpDirection)
        {
            this.characterController?.Jump(jumpDirection);
        }

        /// <summary>
        /// Teleports the character to a new position.
        /// </summary>
        /// <param name="newPosition">The new position.</param>
        public void Teleport(Vector3 newPosition)
        {
            this.characterController?.Teleport(newPosition);
        }

        /// <summary>
        /// Sets the character's velocity.
        /// </summary>
        /// <param name="velocity">The new velocity.</param>
        public void SetVelocity(Vector3 velocity)
        {
            // Velocity is scaled by 1/60. For example, (60,0,0) becomes (1,0,0), a per-step
            // displacement at 60 steps a second.
            this.characterController?.SetVelocity(velocity * (1f / 60f));
        }

        /// <summary>
        /// Rotates the Y-Axis to the Character Controller
        /// </summary>
        /// <param name="yAngle">Angle to rotate</param>
        public void Rotate(float yAngle)
        {
            Matrix4x4 transform = this.InternalBody.Transform;
            Vector3 position = transform.Translation;

            // Translation is cleared before multiplying, so the rotation turns the body in place
            // about its own origin rather than orbiting the world origin.
            transform.Translation = Vector3.Zero;

            // The angle is negated. A positive yAngle rotates the opposite way to a plain
            // CreateFromAxisAngle.
            transform *= Matrix4x4.CreateFromAxisAngle(Vector3.Up, -yAngle);
            transform.Translation = position;

            this.ResetTransform(
                transform.Translation,
                transform.Orientation,
                transform.Scale);
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            base.OnAttached();
            // base.OnAttached creates physicBody first, and the controller is built on it. The
            // step height is passed at creation, and the other parameters are set afterwards.
            this.characterController = this.Managers.PhysicManager3D.CreatePhysicAction<ICharacterController3D>(this.physicBody, this.stepHeight);

            // and we set the advance controller parameters
            this.characterController.FallSpeed = this.fallSpeed;
            this.characterController.JumpSpeed = this.jumpSpeed;
            this.characterController.Gravity = this.gravity;
            this.characterController.MaxSlope = this.maxSlope;

            return true;
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            this.Managers.PhysicManager3D.RemovePhysicAction(this.characterController);
            base.OnDetached();
        }

        /// <inheritdoc/>
        protected override void Update(TimeSpan gameTime)
        {
            base.Update(gameTime);

            if (this.firstUpdate)
            {
                // After attach, the transform only follows the body. Keeping the handler would
                // feed each copy back into SetTransform.
                this.Transform3D.TransformChanged -= this.OnTransformChanged;
                this.firstUpdate = false;
            }

            var transform = this.InternalBody.Transform;
            this.Transform3D.Position = transform.Translation;
            this.Transform3D.Orientation = transform.Orientation;
        }
    }
}
