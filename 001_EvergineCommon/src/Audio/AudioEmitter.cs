using Evergine.Mathematics;
using System;

namespace Evergine.Common.Audio
{
    /// <summary>
    /// Represents a 3D audio emitter
    /// </summary>
    public class AudioEmitter
    {
        private float distanceScaleFactor;
        private float coneInnerAngle;
        private float coneOuterAngle;
        private float coneOuterVolume;

        /// <summary>
        /// 3D Emitter world transform
        /// </summary>
        public Matrix4x4 WorldTransform;

        /// <summary>
        /// Gets or sets the emitter velocity (it will be automatically integrated)
        /// </summary>
        public Vector3 Velocity;

        /// <summary>
        /// Gets or sets the distance model multiplier [0.0f-n]
        /// </summary>
        public float DistanceScaleFactor
        {
            get => this.distanceScaleFactor;

            // Negative input is stored as its magnitude: -2 becomes 2.
            set => this.distanceScaleFactor = Math.Abs(value);
        }

        /// <summary>
        /// Angle, in radians [0-2PI], at which the volume inside the emitter is constant. By default is 2PI
        /// </summary>
        public float ConeInnerAngle
        {
            get => this.coneInnerAngle;

            set
            {
                // Raising the inner angle pushes the outer one up, so inner never exceeds outer.
                // Example: inner set to 3 with outer 2 makes both 3.
                this.coneInnerAngle = MathHelper.Clamp(value, 0.0f, MathHelper.TwoPi);
                this.coneOuterAngle = MathHelper.Max(this.coneInnerAngle, this.coneOuterAngle);
            }
        }

        /// <summary>
        /// Angle, in radians [0-2PI], at which the volume outside the emitter starts to drop off. Must be greater or equal than inner angle. By default is 2PI
        /// </summary>
        public float ConeOuterAngle
        {
            get => this.coneOuterAngle;

            set
            {
                this.coneOuterAngle = MathHelper.Clamp(value, 0.0f, MathHelper.TwoPi);
                // Lowering the outer angle pulls the inner one down, so order matters. Example:
                // outer set to 1 with inner 2 makes both 1.
                this.coneInnerAngle = MathHelper.Min(this.coneInnerAngle, this.coneOuterAngle);
            }
        }

        /// <summary>
        /// Gets or sets the outside cone volume [0-1]. By default is 0.
        /// </summary>
        public float ConeOuterVolume
        {
            get => this.coneOuterVolume;

            set => this.coneOuterVolume = MathHelper.Clamp(value, 0.0f, 1.0f);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioEmitter"/> class.
        /// </summary>
        public AudioEmitter()
        {
            this.WorldTransform = Matrix4x4.Identity;
            this.Velocity = Vector3.Zero;
            this.distanceScaleFactor = 1.0f;
            // Both start at 2PI, so lowering the inner angle leaves the outer alone, while
            // lowering the outer also lowers the inner.
            this.coneInnerAngle = MathHelper.TwoPi;
            this.coneOuterAngle = MathHelper.TwoPi;
            this.coneOuterVolume = 0.0f;
        }
    }
}
