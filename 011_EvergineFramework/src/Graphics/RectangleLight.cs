/*
 * Rectangular light whose culling uses an effective range: LightRange plus half the rectangle's
 * diagonal. RefreshFalloff recomputes that range and a falloff of 1 over its square whenever
 * LightRange, Width or Height is set. ComputeBoundingBox turns the range into an axis-aligned box
 * in front of the light, and both Intersects overloads test against it.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    public class RectangleLight : CubemapLight
    {
        private const float DefaultLightRange = 20;
        private BoundingBox boundingBox;
        private float falloff;
        private float lightRange;
        private float width;
        private float height;

        /// <summary>
        /// LightRange plus half the diagonal. It is used for both falloff and the box.
        /// </summary>
        private float internalRange;

        /// <inheritdoc />
        public override LightType LightType => LightType.RectangleLight;

        /// <inheritdoc />
        public override float LightRange
        {
            get => this.lightRange;

            set
            {
                this.lightRange = value;

                this.RefreshFalloff();

                this.FireOnLightVolumeChanged();
            }
        }

        /// <summary>
        /// Gets the falloff value
        /// </summary>
        public float Falloff => this.falloff;

        /// <summary>
        /// Gets or sets Width size.
        /// </summary>
        public float Width
        {
            get => this.width;

            set
            {
                this.width = value;
                // Width and Height recompute range and falloff but raise no volume-changed event.
                this.RefreshFalloff();
            }
        }

        /// <summary>
        /// Gets or sets Height size.
        /// </summary>
        public float Height
        {
            get => this.height;

            set
            {
                this.height = value;
                this.RefreshFalloff();
            }
        }

        /// <inheritdoc/>
        public override void ComputeBoundingBox(out BoundingBox boundingBox)
        {
            var forward = this.Transform.Forward;
            var position = this.Transform.Position;
            // The box is built around a segment that runs forwards along Forward by the effective
            // range.
            var p0 = position + forward * this.internalRange;
            var delta = p0 - position;
            // For direction d, each component is sqrt(1 - d_i²/|d|²), the reach along that axis of
            // a unit disk perpendicular to d. Forward (0,0,-1) gives (1,1,0).
            var p0p1 = new Vector3(
            (float)Math.Sqrt(1 - (((delta.X * delta.X)) / (Vector3.Dot(delta, delta)))),
            (float)Math.Sqrt(1 - (((delta.Y * delta.Y)) / (Vector3.Dot(delta, delta)))),
            (float)Math.Sqrt(1 - (((delta.Z * delta.Z)) / (Vector3.Dot(delta, delta))))
            );

            var val = new Vector3(this.internalRange);

            // The disk extents around the position and around p0 are clamped to a cube of ±range
            // around the position. A default light at the origin facing (0,0,-1), with range ≈
            // 22.12, gets min (-22.12,-22.12,-22.12) and max (22.12,22.12,0), the half of the cube
            // in front.
            boundingBox.Min = Vector3.Max(Vector3.Min(position - p0p1 * val, p0 - p0p1 * val), position - val);
            boundingBox.Max = Vector3.Min(Vector3.Max(position + p0p1 * val, p0 + p0p1 * val), position + val);
        }

        /// <inheritdoc />
        public override bool Intersects(ref BoundingFrustum frustum)
        {
            // The box is recomputed into the cached field on every test, so it follows the current
            // transform.
            this.ComputeBoundingBox(out this.boundingBox);

            frustum.Intersects(ref this.boundingBox, out bool result, false);

            return result;
        }

        /// <inheritdoc/>
        public override bool Intersects(ref BoundingBox bbox)
        {
            this.ComputeBoundingBox(out this.boundingBox);

            return bbox.Intersects(ref this.boundingBox);
        }

        /// <summary>
        /// Gets Normal direction
        /// </summary>
        public Vector3 Direction => Vector3.Normalize(this.Transform.Forward);

        /// <summary>
        /// Gets Direction left
        /// </summary>
        public Vector3 Left => Vector3.Normalize(this.Transform.Left);

        public RectangleLight()
        {
            // The setter refreshes falloff from the current width and height, so they are
            // assigned first.
            this.width = 3;
            this.height = 3;
            // Goes through the setter: 20 + 0.5·√18 gives an effective range of ≈ 22.12 and a
            // falloff of ≈ 0.00204.
            this.LightRange = DefaultLightRange;
        }

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            // Only position changes raise the volume event for this light.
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

        private void RefreshFalloff()
        {
            this.internalRange = this.lightRange + 0.5f * (float)Math.Sqrt(this.width * this.width + this.height * this.height);
            this.falloff = 1f / (this.internalRange * this.internalRange);
        }
    }
}
