/*
 * Each update sweeps this entity's collider shape along its normalized forward direction for
 * Distance, filtered by Mask. It keeps the first hit, or all hits when All is set. Every
 * successful hit is drawn as a red point with a blue line along its normal. A black line shows the
 * sweep's direction and length from the entity's position.
 */
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Physics3D
{
    public class SweepTestEmitter : Behavior
    {
        [BindComponent]
        Transform3D transform;

        [BindComponent(false)]
        Collider3D collider;

        public CollisionCategory3D Mask { get; set; }

        public float Distance { get; set; }

        public bool All { get; set; }

        public SweepTestEmitter()
        {
            this.Distance = 10;
            this.Mask = CollisionCategory3D.All;
        }

        protected override void Update(TimeSpan gameTime)
        {
            Vector3 forward = this.transform.Forward;
            forward.Normalize();

            if (this.All)
            {
                List<HitResult3D> results = new List<HitResult3D>();

                // The sweep moves the whole collider shape rather than a single line, so hits
                // depend on the shape's extent as well as its path.
                this.collider.SweepTestAll(forward, this.Distance, results, this.Mask);
                foreach (HitResult3D hit in results)
                {
                    this.DrawHit(hit);
                }
            }
            else
            {
                HitResult3D hit = this.collider.SweepTest(forward, this.Distance, this.Mask);
                this.DrawHit(hit);
            }

            if (this.Managers.RenderManager is RenderManager manager)
            {
                Color color = Color.Black;
                manager.LineBatch3D.DrawLine(this.transform.Position, this.transform.Position + (this.transform.Forward * this.Distance), color);
            }
        }

        private void DrawHit(HitResult3D hit)
        {
            if (this.Managers.RenderManager is RenderManager manager)
            {
                LineBatch3D batch = manager.LineBatch3D;
                // Failed hits draw nothing, and nothing is drawn at all without a render manager.
                if (hit.Succeeded)
                {
                    batch.DrawPoint(hit.Point, 0.1f, Color.Red);
                    batch.DrawLine(hit.Point, hit.Point + hit.Normal, Color.Blue);
                }
            }
        }
    }
}
