/*
 * Tube light modelled as a segment of Length centred on the position along Left. The box expands
 * both ends by LightRange on every axis, and the falloff is 1 over LightRange squared. Assigning
 * LightRange or moving the transform raises the volume event, while Length and Radius only store
 * values.
 */
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    public class TubeLight : CubemapLight
    {
        private const float DefaultLightRange = 20;
        private float falloff;
        private float lightRange;
        private float length;
        private float radius;

        private BoundingBox boundingBox;

        /// <inheritdoc />
        public override LightType LightType => LightType.TubeLight;

        /// <inheritdoc />
        public override float LightRange
        {
            get => this.lightRange;

            set
            {
                this.lightRange = value;
                this.falloff = 1f / (value * value);

                this.FireOnLightVolumeChanged();
            }
        }

        /// <summary>
        /// Gets falloff
        /// </summary>
        public float Falloff => this.falloff;

        /// <summary>
        /// Gets or sets Length.
        /// </summary>
        public float Length
        {
            get => this.length;

            set => this.length = value;
        }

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
            var halfLength = this.Length * 0.5f;

            // With Length 6, range 20, the origin and Left (1,0,0), p0 is (-3,0,0) and p1 is
            // (3,0,0), so the box is (-23,-20,-20) to (23,20,20).
            var p0 = this.Transform.Position - this.Left * halfLength;
            var p1 = this.Transform.Position + this.Left * halfLength;
            var val = new Vector3(this.lightRange);

            boundingBox.Max = Vector3.Max(p0 + val, p1 + val);
            boundingBox.Min = Vector3.Min(p0 - val, p1 - val);
        }

        /// <inheritdoc />
        public override bool Intersects(ref BoundingFrustum frustum)
        {
            // Recomputed on every test so it follows the current transform.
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
        /// Gets the Direction Left.
        /// </summary>
        public Vector3 Left => Vector3.Normalize(this.Transform.Forward);

        public TubeLight()
        {
            this.LightRange = DefaultLightRange;
            // Set through the fields directly, so no event is raised.
            this.length = 6;
            this.radius = 0.2f;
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
