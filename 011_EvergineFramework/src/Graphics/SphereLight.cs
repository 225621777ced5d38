/*
 * Spherical light with a falloff of 1 over LightRange squared. Both Intersects overloads test a
 * sphere of radius LightRange around Position, while ComputeBoundingBox returns the enclosing
 * cube; Radius affects neither. Assigning LightRange or moving the transform raises the
 * volume-changed event.
 */
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    public class SphereLight : CubemapLight
    {
        private const float DefaultLightRange = 20;
        private float falloff;
        private float lightRange;
        private float radius;

        /// <summary>
        /// Gets a bounding sphere to make a bounding test using Position and LightRange
        /// </summary>
        public BoundingSphere BoundingSphere => new BoundingSphere(this.Position, this.lightRange);

        /// <inheritdoc />
        public override LightType LightType => LightType.SphereLight;

        /// <inheritdoc />
        public override float LightRange
        {
            get => this.lightRange;

            set
            {
                this.lightRange = value;
                // A range of 20 gives a falloff of 0.0025.
                this.falloff = 1f / (value * value);

                this.FireOnLightVolumeChanged();
            }
        }

        /// <summary>
        /// Gets the falloff
        /// </summary>
        public float Falloff => this.falloff;

        /// <summary>
        /// Gets or sets radius.
        /// </summary>
        public float Radius
        {
            get => this.radius;

            set => this.radius = value;
        }

        /// <inheritdoc/>
        public override void ComputeBoundingBox(out BoundingBox boundingBox)
        {
            var position = this.Transform.Position;
            // A cube of side 2·LightRange centred on the transform position.
            boundingBox.Max.X = position.X + this.lightRange;
            boundingBox.Max.Y = position.Y + this.lightRange;
            boundingBox.Max.Z = position.Z + this.lightRange;
            boundingBox.Min.X = position.X - this.lightRange;
            boundingBox.Min.Y = position.Y - this.lightRange;
            boundingBox.Min.Z = position.Z - this.lightRange;
        }

        /// <inheritdoc />
        public override bool Intersects(ref BoundingFrustum frustum)
        {
            BoundingSphere boundingSphere = this.BoundingSphere;
            // Frustum culling uses the sphere, which is tighter than the cube.
            frustum.Intersects(ref boundingSphere, out bool result);

            return result;
        }

        /// <summary>
        /// Whether a sphere light contains a boundingbox or not.
        /// </summary>
        /// <param name="bbox">Boundingbox.</param>
        /// <returns>True if the sphere light contains the boundingbox</returns>
        public override bool Intersects(ref BoundingBox bbox)
        {
            BoundingSphere boundingSphere = this.BoundingSphere;
            bbox.Intersects(ref boundingSphere, out bool result);

            return result;
        }

        /// <summary>
        /// Gets Normal direction.
        /// </summary>
        public Vector3 Direction => Vector3.Normalize(this.Transform.Forward);

        public SphereLight()
        {
            this.LightRange = DefaultLightRange;
            // Radius is only stored and plays no part in culling here.
            this.Radius = 2;
        }

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            // The position subscription lasts only while the light is attached.
            this.Transform.PositionChanged += this.OnPositionChanged;
            return base.OnAttached();
        }

        /// <inheritdoc />
        protected override void OnDetached()
        {
            base.OnDetached();
            this.Transform.PositionChanged -= this.OnPositionChanged;
        }

        private void OnPositionChanged(object sender, EventArgs e)
        {
            this.FireOnLightVolumeChanged();
        }
    }
}
