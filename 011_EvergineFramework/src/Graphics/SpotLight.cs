/*
 * Cone-shaped light. The setters clamp both cone angles to [0, π] and keep the inner angle no
 * wider than the outer one. They then refresh a scale and offset that map the cosine of a point's
 * angle from the axis to 0 at the outer edge and 1 at the inner edge. ComputeBoundingBox encloses
 * the cone for culling, and RefreshViewProjection builds the shadow view and projection matrices
 * from the outer angle, the near plane and the range.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    public class SpotLight : VolumeLight
    {
        private const float DefaultLightRange = 20;
        private BoundingBox boundingBox;
        private float lightRange;
        private float outerConeAngle;
        private float innerConeAngle;
        /// <summary>
        /// X holds the scale and Y the offset, applied as cosθ·X + Y.
        /// </summary>
        private Vector2 scaleOffset;
        private float falloff;
        private float shadowNearPlane = 0.1f;

        /// <inheritdoc />
        public override LightType LightType => LightType.SpotLight;

        /// <summary>
        /// Gets scale and offset.
        /// </summary>
        public Vector2 ScaleOffset => this.scaleOffset;

        /// <summary>
        /// Gets or sets the shadow near plane.
        /// </summary>
        public float ShadowNearPlane
        {
            get => this.shadowNearPlane;

            set
            {
                // Clamped to [0, LightRange] using the range at the time of assignment.
                this.shadowNearPlane = Math.Max(0, Math.Min(this.lightRange, value));
                this.FireOnLightVolumeChanged();
            }
        }

        /// <summary>
        /// Gets or sets the outer cone angle.
        /// </summary>
        /// <value>The outer cone angle.</value>
        public float OuterConeAngle
        {
            get => this.outerConeAngle;

            set
            {
                // Narrowing the outer cone drags the inner cone down with it.
                this.outerConeAngle = Math.Max(0, Math.Min(value, MathHelper.Pi));
                if (this.outerConeAngle < this.innerConeAngle)
                {
                    this.innerConeAngle = this.outerConeAngle;
                }

                this.RefreshScaleOffset();
                this.FireOnLightVolumeChanged();
            }
        }

        /// <summary>
        /// Gets or sets the inner cone angle.
        /// </summary>
        /// <value>The inner cone angle.</value>
        public float InnerConeAngle
        {
            get => this.innerConeAngle;

            set
            {
                this.innerConeAngle = Math.Max(0, Math.Min(value, MathHelper.Pi));
                // Widening past the outer cone raises the outer angle to the passed value and
                // fires the volume event. A change within the outer cone only refreshes scale and
                // offset, because the bounds depend only on the outer angle.
                if (this.innerConeAngle > this.outerConeAngle)
                {
                    this.outerConeAngle = value;

                    this.RefreshScaleOffset();
                    this.FireOnLightVolumeChanged();
                }
                else
                {
                    this.RefreshScaleOffset();
                }
            }
        }

        /// <inheritdoc />
        public float LightRange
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
        /// Gets falloff value.
        /// </summary>
        public float Falloff => this.falloff;

        /// <summary>
        /// Gets normal direction.
        /// </summary>
        public Vector3 Direction => Vector3.Normalize(this.Transform.Forward);

        /// <summary>
        /// Gets position.
        /// </summary>
        [DontRenderProperty]
        public Vector3 Position => this.Transform.Position;

        public SpotLight()
        {
            // Sets π/4 radians before the range, so the inner angle stays 0.
            this.OuterConeAngle = 0.7853982f;
            this.LightRange = DefaultLightRange;
        }

        /// <inheritdoc />
        public override bool Intersects(ref BoundingFrustum frustum)
        {
            this.ComputeBoundingBox(out this.boundingBox);

            frustum.Intersects(ref this.boundingBox, out bool result, false);

            return result;
        }

        /// <summary>
        /// Whether an spot light contains a boundingbox or not.
        /// </summary>
        /// <param name="bbox">Boundingbox.</param>
        /// <returns>True if the spot light contains the boundingbox</returns>
        public override bool Intersects(ref BoundingBox bbox)
        {
            this.ComputeBoundingBox(out this.boundingBox);

            return bbox.Intersects(ref this.boundingBox);
        }

        /// <inheritdoc />
        public override void ComputeBoundingBox(out BoundingBox boundingBox)
        {
            // Radius of the cone's base circle: π/4 and a range of 20 give tan(π/8)·20 ≈ 8.28.
            var radius = (float)(Math.Tan(this.outerConeAngle / 2f) * this.lightRange);
            var forward = this.Transform.Forward;
            var position = this.Transform.Position;
            var p0 = position + forward * this.lightRange;
            var delta = p0 - position;
            var p0p1 = new Vector3(
            (float)Math.Sqrt(1 - (((delta.X * delta.X)) / (Vector3.Dot(delta, delta)))),
            (float)Math.Sqrt(1 - (((delta.Y * delta.Y)) / (Vector3.Dot(delta, delta)))),
            (float)Math.Sqrt(1 - (((delta.Z * delta.Z)) / (Vector3.Dot(delta, delta))))
            );

            // The box spans the apex and the base disk. At the origin facing (0,0,-1) it runs from
            // (-8.28,-8.28,-20) to (8.28,8.28,0).
            boundingBox.Min = Vector3.Min(position, p0 - p0p1 * radius);
            boundingBox.Max = Vector3.Max(position, p0 + p0p1 * radius);
        }

        private void RefreshScaleOffset()
        {
            var cosOuter = (float)Math.Cos(this.OuterConeAngle * 0.5f);
            var cosInner = (float)Math.Cos(this.InnerConeAngle * 0.5f);
            // The difference is floored at 1/1024, so equal angles give a scale of 1024 instead of
            // a division by zero. With outer π/4 and inner 0, cosOuter ≈ 0.9239, scale ≈ 13.14 and
            // offset ≈ -12.14; a cosine of 1 maps to 1 and cosOuter maps to 0.
            var angleDif = Math.Max(0.0009765625f, cosInner - cosOuter);
            var scale = 1.0f / angleDif;
            var offset = -cosOuter * scale;
            this.scaleOffset.X = scale;
            this.scaleOffset.Y = offset;
        }

        /// <inheritdoc />
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Recomputed after loading so scale and offset match the loaded angles.
            this.RefreshScaleOffset();
        }

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            // Subscribes to TransformChanged, not only position changes, because rotation moves
            // the cone and its box.
            this.Transform.TransformChanged += this.OnTransformChanged;
            return base.OnAttached();
        }

        /// <inheritdoc />
        protected override void OnDetached()
        {
            base.OnDetached();
            this.Transform.TransformChanged -= this.OnTransformChanged;
        }

        private void OnTransformChanged(object sender, EventArgs e)
        {
            this.FireOnLightVolumeChanged();
        }

        internal void RefreshViewProjection()
        {
            bool isInvertingZBuffer = Application.Current.Container.Resolve<GraphicsContext>().ReverseZBuffer;
            bool isFlipProjectionRequired = this.graphicsContextCapabilities.FlipProjectionRequired;
            bool isZeroToOneClipDepth = this.graphicsContextCapabilities.ClipDepth == ClipDepth.ZeroToOne;

            // Field of view is the outer angle, aspect is 1, and the planes are shadowNearPlane
            // and LightRange. projection passes true where renderProjection passes the device's
            // ZeroToOne clip-depth flag, and both follow ReverseZBuffer.
            this.projection = Matrix4x4.CreatePerspectiveFieldOfView(this.OuterConeAngle, 1.0f, this.shadowNearPlane, this.lightRange, true, true, isInvertingZBuffer);
            this.renderProjection = Matrix4x4.CreatePerspectiveFieldOfView(this.OuterConeAngle, 1.0f, this.shadowNearPlane, this.lightRange, true, isZeroToOneClipDepth, isInvertingZBuffer);
            // The inverse is taken before the Y flip below.
            this.renderProjectionInverse = Matrix4x4.Invert(this.renderProjection);

            if (isFlipProjectionRequired)
            {
                // Only the render projection is flipped.
                this.renderProjection.M22 = -this.renderProjection.M22;
            }

            this.view = this.Transform.WorldInverseTransform;

            this.viewProjection = Matrix4x4.Multiply(this.view, this.projection);
            this.renderViewProjection = Matrix4x4.Multiply(this.view, this.renderProjection);
            this.renderViewProjectionInverse = Matrix4x4.Invert(this.renderViewProjection);

            // The frustum is built from the unflipped viewProjection.
            this.boundingFrustum.SetMatrix(ref this.viewProjection);
        }
    }
}
