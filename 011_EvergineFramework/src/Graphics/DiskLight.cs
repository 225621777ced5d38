/*
 * Provides a disk-shaped light with a limited range that faces along the transform's forward axis.
 * Culling tests call ComputeBoundingBox on each call and store the box in a field that is reused.
 * Changing LightRange, or moving the entity while the light is attached, calls
 * FireOnLightVolumeChanged; changing Radius does not, and the box does not depend on Radius.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    public class DiskLight : CubemapLight
    {
        private const float DefaultLightRange = 20;
        private BoundingBox boundingBox;
        private float falloff;
        private float lightRange;
        private float radius;

        public override LightType LightType => LightType.DiskLight;

        public override float LightRange
        {
            get => this.lightRange;
            set
            {
                this.lightRange = value;
                // Inverse square of the range: a range of 20 gives 1/400 = 0.0025, and a range of
                // 0 gives float infinity.
                this.falloff = 1 / (value * value);

                this.FireOnLightVolumeChanged();
            }
        }

        public float Radius
        {
            get => this.radius;
            set => this.radius = value;
        }

        public float Falloff => this.falloff;

        public override void ComputeBoundingBox(out BoundingBox boundingBox)
        {
            Vector3 direction = this.Transform.Forward;
            Vector3 position = this.Transform.Position;
            Vector3 furthestPoint = position + (direction * this.lightRange);

            // e spans from the light to its furthest point. For each axis, d is the extent along
            // that axis of a unit disk perpendicular to e.
            Vector3 e = furthestPoint - position;
            float eDotE = Vector3.Dot(e, e);
            // Example: forward (0,0,1) with range 20 gives d = (1,1,0), so the box spans ±20 in X
            // and Y and 0 to 20 in Z around the position.
            Vector3 d = new Vector3(
                (float)Math.Sqrt(1 - ((e.X * e.X) / eDotE)),
                (float)Math.Sqrt(1 - ((e.Y * e.Y) / eDotE)),
                (float)Math.Sqrt(1 - ((e.Z * e.Z) / eDotE)));

            Vector3 lightRange = new Vector3(this.lightRange);

            // The box around both disk ends is clamped to the cube of half-size lightRange
            // centered on the position.
            boundingBox.Min = Vector3.Max(
                Vector3.Min(
                    position - (d * lightRange),
                    furthestPoint - (d * lightRange)),
                position - lightRange);

            boundingBox.Max = Vector3.Min(
                Vector3.Max(
                    position + (d * lightRange),
                    furthestPoint + (d * lightRange)),
                position + lightRange);
        }

        public override bool Intersects(ref BoundingFrustum frustum)
        {
            this.ComputeBoundingBox(out this.boundingBox);
            bool intersects;

            frustum.Intersects(ref this.boundingBox, out intersects);

            return intersects;
        }

        public override bool Intersects(ref BoundingBox bbox)
        {
            this.ComputeBoundingBox(out this.boundingBox);

            return bbox.Intersects(ref this.boundingBox);
        }

        /// <summary>
        /// Up is taken from Transform.Left, not from Transform.Up.
        /// </summary>
        public Vector3 Direction => Vector3.Normalize(this.Transform.Forward);

        public Vector3 Up => Vector3.Normalize(this.Transform.Left);

        public DiskLight()
        {
            // Set through the property so that falloff is computed together with the default
            // range.
            this.LightRange = DefaultLightRange;
            this.Radius = 2.0f;
        }

        protected override bool OnAttached()
        {
            // Subscribes before the base attach; the bound Transform must already be available.
            this.Transform.PositionChanged += this.OnPositionChanged;
            return base.OnAttached();
        }

        protected override void OnDetached()
        {
            base.OnDetached();
            // Unsubscribes after the base detach, matching the subscription made in OnAttached.
            this.Transform.PositionChanged -= this.OnPositionChanged;
        }

        private void OnPositionChanged(object sender, EventArgs e)
        {
            this.FireOnLightVolumeChanged();
        }
    }
}
