/*
 * Moves a character through a Bullet collision world by sweeping its convex shape rather than
 * simulating forces. UpdateAction, run once per simulation step, applies gravity to a vertical
 * velocity clamped to the jump and fall speeds, then runs StepUp, StepForwardAndStrafe and
 * StepDown in that order; each reads and moves the shared currentPosition and targetPosition. Jump
 * only sets the velocity that the next step uses, and the result is written back to the ghost
 * object's transform.
 */
using System;
using BulletSharp;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    /// <summary>
    /// Kinematic walker driving a ghost object. Each step it sweeps the convex shape up by the step
    /// height, then along the walk direction (sliding along what it meets), then down by the step
    /// height plus the fall, ignoring the ghost itself and, going down, slopes steeper than MaxSlope.
    /// </summary>
    public class CustomKinematicCharacterController : IAction
    {
        /// <summary>
        /// Caps the sweeps per step while sliding, so a move wedged between surfaces ends rather
        /// than looping.
        /// </summary>
        private const int MaxSlideIterations = 10;

        private readonly PairCachingGhostObject ghostObject;
        private readonly ConvexShape convexShape;
        private readonly Vector3 up;
        private readonly float stepHeight;

        private float fallSpeed = 55.0f;
        private float jumpSpeed = 10.0f;
        private float maxSlopeRadians;
        private float maxSlopeCosine;
        private float verticalVelocity;
        /// <summary>
        /// This step's vertical distance, velocity times step time; a positive value adds to the
        /// step-up.
        /// </summary>
        private float verticalOffset;
        /// <summary>
        /// How far StepUp actually rose this step; StepDown drops by it first to undo the rise.
        /// </summary>
        private float currentStepOffset;
        private bool wasJumping;

        private Vector3 walkDirection;
        private Vector3 currentPosition;
        private Vector3 targetPosition;

        public CustomKinematicCharacterController(PairCachingGhostObject ghostObject, ConvexShape convexShape, float stepHeight, int upAxis = 1)
        {
            this.ghostObject = ghostObject;
            this.convexShape = convexShape;
            this.stepHeight = stepHeight;
            // Axis 0 picks X, 2 picks Z and any other value Y.
            this.up = upAxis == 0 ? Vector3.UnitX : (upAxis == 2 ? Vector3.UnitZ : Vector3.UnitY);
            // π/4, a 45-degree slope, whose cosine of about 0.7071 the setter stores for StepDown.
            this.MaxSlope = 0.785398163f;
            this.Gravity = 9.8f * 3;
        }

        /// <summary>
        /// Steepest walkable slope, in radians.
        /// </summary>
        public float MaxSlope
        {
            get => this.maxSlopeRadians;
            set
            {
                this.maxSlopeRadians = value;
                this.maxSlopeCosine = MathF.Cos(value);
            }
        }

        public float Gravity { get; set; }

        /// <summary>
        /// True only when both are exactly zero, which a hit in StepUp or StepDown sets; any jump
        /// or fall makes it false.
        /// </summary>
        public bool OnGround => this.verticalVelocity == 0 && this.verticalOffset == 0;

        public void SetFallSpeed(float fallSpeed) => this.fallSpeed = fallSpeed;

        public void SetJumpSpeed(float jumpSpeed) => this.jumpSpeed = jumpSpeed;

        /// <summary>
        /// Sets the displacement applied on every simulation step.
        /// </summary>
        public void SetWalkDirection(Vector3 walkDirection) => this.walkDirection = walkDirection;

        public void Jump()
        {
            this.verticalVelocity = this.jumpSpeed;
            this.wasJumping = true;
        }

        public void Jump(ref Vector3 jumpDirection)
        {
            // A zero direction jumps with the configured speed; otherwise its length is the speed.
            this.verticalVelocity = jumpDirection.LengthSquared() == 0 ? this.jumpSpeed : jumpDirection.Length();
            this.wasJumping = true;
        }

        public void Warp(ref Vector3 origin)
        {
            var transform = this.ghostObject.WorldTransform;
            transform.Translation = origin;
            this.ghostObject.WorldTransform = transform;
        }

        public void UpdateAction(CollisionWorld collisionWorld, float deltaTimeStep)
        {
            var transform = this.ghostObject.WorldTransform;
            this.currentPosition = transform.Translation;

            // Example: with the default gravity of 29.4 and a 1/60 s step, each update removes
            // 0.49, so a jump at 10 rises for about 20 steps.
            this.verticalVelocity -= this.Gravity * deltaTimeStep;
            // Upward speed is capped at jumpSpeed, so Jump with a vector longer than that is still
            // limited to it.
            if (this.verticalVelocity > 0 && this.verticalVelocity > this.jumpSpeed)
            {
                this.verticalVelocity = this.jumpSpeed;
            }

            // Downward speed is capped at the magnitude of fallSpeed, whatever its sign.
            if (this.verticalVelocity < 0 && Math.Abs(this.verticalVelocity) > Math.Abs(this.fallSpeed))
            {
                this.verticalVelocity = -Math.Abs(this.fallSpeed);
            }

            this.verticalOffset = this.verticalVelocity * deltaTimeStep;

            this.StepUp(collisionWorld);
            this.StepForwardAndStrafe(collisionWorld);
            this.StepDown(collisionWorld, deltaTimeStep);

            transform.Translation = this.currentPosition;
            this.ghostObject.WorldTransform = transform;
        }

        public void DebugDraw(DebugDraw debugDrawer)
        {
        }

        /// <summary>
        /// Casts the shape between two positions with the ghost's rotation, filtering by the
        /// ghost's own collision group and mask, or group 1 and all masks without a broadphase
        /// handle; up and the slope dot pass to the result callback, and the closest accepted hit's
        /// normal and fraction come back.
        /// </summary>
        private bool Sweep(CollisionWorld world, Vector3 from, Vector3 to, Vector3 up, float minSlopeDot, out Vector3 hitNormal, out float fraction)
        {
            var start = this.ghostObject.WorldTransform;
            var end = start;
            start.Translation = from;
            end.Translation = to;
            var callback = new CustomKinematicClosestNotMeConvexResultCallback(this.ghostObject, up, minSlopeDot)
            {
                CollisionFilterGroup = this.ghostObject.BroadphaseHandle?.CollisionFilterGroup ?? 1,
                CollisionFilterMask = this.ghostObject.BroadphaseHandle?.CollisionFilterMask ?? -1,
            };
            world.ConvexSweepTestRef(this.convexShape, ref start, ref end, callback);
            hitNormal = callback.HitNormalWorld;
            fraction = callback.ClosestHitFraction;
            return callback.HasHit;
        }

        private void StepUp(CollisionWorld world)
        {
            // A rising jump adds its offset: step height 0.35 with offset 0.1 tries to rise 0.45.
            float stepUp = this.stepHeight + (this.verticalOffset > 0 ? this.verticalOffset : 0);
            this.targetPosition = this.currentPosition + (this.up * stepUp);

            if (this.Sweep(world, this.currentPosition, this.targetPosition, -this.up, 0.7071f, out var normal, out float fraction))
            {
                // Only a ceiling (a surface facing down at us) stops the step up.
                if (Vector3.Dot(normal, this.up) < 0)
                {
                    this.currentStepOffset = stepUp * fraction;
                    this.currentPosition = Vector3.Lerp(this.currentPosition, this.targetPosition, fraction);
                }
                else
                {
                    this.currentStepOffset = stepUp;
                    this.currentPosition = this.targetPosition;
                }

                // Any accepted hit, ceiling or not, ends vertical motion for this step.
                this.verticalVelocity = 0;
                this.verticalOffset = 0;
            }
            else
            {
                this.currentStepOffset = stepUp;
                this.currentPosition = this.targetPosition;
            }
        }

        private void StepForwardAndStrafe(CollisionWorld world)
        {
            // The walk direction is a per-step displacement: no time step scales it.
            this.targetPosition = this.currentPosition + this.walkDirection;
            float fraction = 1.0f;
            // fraction is the unspent share of the move; sliding stops once it falls to 1% or
            // below.
            for (int i = 0; i < MaxSlideIterations && fraction > 0.01f; i++)
            {
                if ((this.targetPosition - this.currentPosition).LengthSquared() <= 1e-12f)
                {
                    break;
                }

                if (!this.Sweep(world, this.currentPosition, this.targetPosition, Vector3.Zero, -1.0f, out var normal, out float hitFraction))
                {
                    this.currentPosition = this.targetPosition;
                    break;
                }

                fraction -= hitFraction;

                // Keep only the part of the remaining move that runs along the hit surface.
                var remaining = this.targetPosition - this.currentPosition;
                this.currentPosition = Vector3.Lerp(this.currentPosition, this.targetPosition, hitFraction);
                // Example: remaining (1, 0, 0) against normal (-0.6, 0, 0.8) slides along (0.64,
                // 0, 0.48); with hitFraction 0.5 the new target lies (0.32, 0, 0.24) past the
                // stopping point.
                var slide = remaining - (normal * Vector3.Dot(remaining, normal));
                this.targetPosition = this.currentPosition + (slide * (1 - hitFraction));
            }
        }

        private void StepDown(CollisionWorld world, float dt)
        {
            float downVelocity = (this.verticalVelocity < 0 ? -this.verticalVelocity : 0) * dt;
            // The drop distance is capped at fallSpeed only while jumping or already airborne.
            if (downVelocity > 0 && downVelocity > this.fallSpeed && (this.wasJumping || !this.OnGround))
            {
                downVelocity = this.fallSpeed;
            }

            // Dropping by the step-up first returns a character walking on flat ground to its
            // starting height.
            var stepDrop = this.up * (this.currentStepOffset + downVelocity);
            this.targetPosition = this.currentPosition - stepDrop;

            if (this.Sweep(world, this.currentPosition, this.targetPosition, this.up, this.maxSlopeCosine, out _, out float fraction))
            {
                this.currentPosition = Vector3.Lerp(this.currentPosition, this.targetPosition, fraction);
                this.verticalVelocity = 0;
                this.verticalOffset = 0;
                this.wasJumping = false;
            }
            else
            {
                // With no accepted hit the whole drop is taken, which is how the character falls
                // off ledges.
                this.currentPosition = this.targetPosition;
            }
        }
    }
}
