/*
 * Wraps a Bullet kinematic character controller as a physics action that moves a ghost body. The
 * constructor marks the ghost body as a character object, builds the controller from the body's
 * convex collider and subscribes to collider changes. Each change rebuilds the controller: the old
 * action is removed from the world, then a new one is created and added. Fall speed, jump speed,
 * gravity and max slope are kept in fields so that every rebuild can reapply them. Movement calls
 * do nothing while no controller exists.
 */
using System;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public class BulletCharacterController3D : BulletPhysicAction3D, ICharacterController3D
    {
        /// <summary>
        /// The Bullet action that drives the ghost body. It stays null until the ghost body has a
        /// convex collider.
        /// </summary>
        internal CustomKinematicCharacterController characterController;
        private float stepHeight;
        private float jumpSpeed;
        private float fallSpeed;
        private float maxSlope;
        private float gravity;
        private BulletGhostBody3D ghostBody;

        public float StepHeight
        {
            get { return this.stepHeight; }
            // The controller takes step height as a constructor argument, so changing it rebuilds
            // the whole action instead of updating it in place.
            set
            {
                this.stepHeight = value;
                this.RefreshCharacter();
            }
        }

        public float FallSpeed
        {
            get => this.fallSpeed;
            set
            {
                this.fallSpeed = value;
                // Without a controller the value is only stored. InstantiateAction pushes it to
                // the controller once one is created.
                if (this.characterController != null)
                {
                    this.characterController.SetFallSpeed(value);
                }
            }
        }

        public float JumpSpeed
        {
            get => this.jumpSpeed;
            set
            {
                this.jumpSpeed = value;
                if (this.characterController != null)
                {
                    this.characterController.SetJumpSpeed(value);
                }
            }
        }

        public float MaxSlope
        {
            get { return this.maxSlope; }
            set
            {
                this.maxSlope = value;
                if (this.characterController is not null)
                {
                    this.characterController.MaxSlope = value;
                }
            }
        }

        public float Gravity
        {
            get { return this.gravity; }
            set
            {
                this.gravity = value;
                if (this.characterController is not null)
                {
                    this.characterController.Gravity = value;
                }
            }
        }

        /// <summary>
        /// Reports false while no controller exists.
        /// </summary>
        public bool OnGround => this.characterController?.OnGround ?? false;

        public BulletCharacterController3D(BulletPhysicManager3D simulation3D, BulletGhostBody3D ghostBody, float stepHeight)
            : base(simulation3D)
        {
            this.stepHeight = stepHeight;
            this.ghostBody = ghostBody;
            // Adds the character-object flag to the ghost body's existing collision flags without
            // clearing the others.
            this.ghostBody.Body.CollisionFlags |= BulletSharp.CollisionFlags.CharacterObject;
            this.InstantiateAction();
            // Removing the handler before adding it keeps it from being attached twice.
            this.ghostBody.OnColliderCollectionChanged -= this.OnColliderCollectionChanged;
            this.ghostBody.OnColliderCollectionChanged += this.OnColliderCollectionChanged;
        }

        /// <summary>
        /// Forces the character to jump up by jumpSpeed.
        /// </summary>
        public void Jump()
        {
            this.characterController?.Jump();
        }

        /// <summary>
        /// Forces the character to jump with specific velocity by jumpSpeed.
        /// </summary>
        /// <param name="jumpDirection">Direction and Velocity of jump</param>
        public void Jump(Vector3 jumpDirection)
        {
            this.characterController?.Jump(ref jumpDirection);
        }

        /// <summary>
        /// Warps a character to a different location in the world only if this location is
        /// collision free. It's still recommended to use this once after character construction
        /// to avoid penetration with other objects in the scene.
        /// </summary>
        /// <param name="newPosition">New position</param>
        public void Teleport(Vector3 newPosition)
        {
            this.characterController?.Warp(ref newPosition);
        }

        /// <summary>
        /// Sets the velocity vector of this character.
        /// </summary>
        /// <param name="velocity">Velocity</param>
        public void SetVelocity(Vector3 velocity)
        {
            // The velocity is handed to the controller as its walk direction.
            this.characterController?.SetWalkDirection(velocity);
        }

        public override void Dispose()
        {
            this.ghostBody.OnColliderCollectionChanged -= this.OnColliderCollectionChanged;
        }

        private void InstantiateAction()
        {
            var convexCollider = this.ghostBody.GetConvexCollider();
            // With no convex collider, no controller is built, and the property setters only store
            // their values.
            if (convexCollider != null)
            {
                this.characterController = new CustomKinematicCharacterController(this.ghostBody.Body, convexCollider.InternalShape as BulletSharp.ConvexShape, this.stepHeight, 1);
                this.action = this.characterController;
                this.Simulation3D.World.AddAction(this.characterController);

                // A new controller does not carry the old settings, so the stored values are
                // reapplied through the setters. During construction these fields are still zero
                // unless set elsewhere.
                this.FallSpeed = this.fallSpeed;
                this.JumpSpeed = this.jumpSpeed;
                this.Gravity = this.gravity;
                this.MaxSlope = this.maxSlope;
            }
        }

        private void RefreshCharacter()
        {
            // The previous action is removed from the world first so that only one controller
            // drives the ghost body.
            this.DestroyAction();
            this.InstantiateAction();
        }

        /// <summary>
        /// A change to the ghost body's colliders rebuilds the controller so it uses the current
        /// convex shape.
        /// </summary>
        private void OnColliderCollectionChanged(object sender, EventArgs e)
        {
            this.RefreshCharacter();
        }
    }
}
