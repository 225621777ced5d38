/*
 * Provides an omnidirectional light that reaches a sphere of radius LightRange around its
 * position. The frustum and box culling tests use that sphere, while ComputeBoundingBox returns
 * the cube that encloses it. Setting LightRange recomputes the diameter and the falloff and calls
 * FireOnLightVolumeChanged. While attached, the light also calls it whenever the transform's
 * position changes, and it stops listening on detach. The constructor applies a default range of
 * 20 through the property, so the derived values are set from the start.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    public class PointLight : CubemapLight
    {
        private const float DefaultLightRange = 20;
        private float lightRange;
        private float falloff;
        private float lightDiameter;

        /// <summary>
        /// Built anew from the current position and range on every access, so it follows movement
        /// without any caching.
        /// </summary>
        public BoundingSphere BoundingSphere => new BoundingSphere(this.Position, this.lightRange);

        public override LightType LightType => LightType.PointLight;

        public override float LightRange
        {
            get => this.lightRange;
            set
            {
                this.lightRange = value;

                this.lightDiameter = value * 2;
                // Inverse square of the range: 20 gives 0.0025, and a range of 0 gives float
                // infinity.
                this.falloff = 1 / (value * value);
                
                this.FireOnLightVolumeChanged();
            }
        }

        public float Falloff
        {
            get => this.falloff;
        }

        public PointLight()
        {
            this.LightRange = DefaultLightRange;
        }

        public override bool Intersects(ref BoundingFrustum frustum)
        {
            BoundingSphere sphere = this.BoundingSphere;

            bool intersects;
            frustum.Intersects(ref sphere, out intersects);

            return intersects;
        }

        public override bool Intersects(ref BoundingBox bbox)
        {
            BoundingSphere sphere = this.BoundingSphere;
            bool intersects;
            bbox.Intersects(ref sphere, out intersects);

            return intersects;
        }

        /// <summary>
        /// A cube with half-size lightRange; for example, position (1,2,3) with range 20 gives Min
        /// (−19,−18,−17) and Max (21,22,23).
        /// </summary>
        public override void ComputeBoundingBox(out BoundingBox boundingBox)
        {
            Vector3 position = this.Transform.Position;

            boundingBox.Max.X = position.X + this.lightRange;
            boundingBox.Max.Y = position.Y + this.lightRange;
            boundingBox.Max.Z = position.Z + this.lightRange;
            boundingBox.Min.X = position.X - this.lightRange;
            boundingBox.Min.Y = position.Y - this.lightRange;
            boundingBox.Min.Z = position.Z - this.lightRange;
        }

        protected override bool OnAttached()
        {
            // Subscribes before the base attach, which registers the light with the render
            // manager.
            this.Transform.PositionChanged += this.OnPositionChanged;
            return base.OnAttached();
        }

        protected override void OnDetached()
        {
            // Unsubscribes after the base detach, matching the subscription made in OnAttached.
            base.OnDetached();
            this.Transform.PositionChanged -= this.OnPositionChanged;
        }

        private void OnPositionChanged(object sender, EventArgs e)
        {
            this.FireOnLightVolumeChanged();
        }
    }
}
