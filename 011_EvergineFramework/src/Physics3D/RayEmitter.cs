/*
 * Each update casts a ray from the entity's position along its normalized forward direction, up to
 * Distance and filtered by Mask. It keeps the closest hit, or every hit when All is set. Each
 * successful hit gets a red point and a short yellow line along its normal. When Force is positive
 * and the hit body is a rigid body, a force along forward, scaled by Force, is applied at the hit
 * point. The full ray length is then drawn in blue.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Physics3D
{
    public class RayEmitter : Behavior
    {
        [BindComponent]
        Transform3D transform;

        public CollisionCategory3D Mask { get; set; }

        public float Distance { get; set; }

        public bool All { get; set; }

        public float Force { get; set; }

        public RayEmitter()
        {
            this.Distance = 10;
            this.Mask = CollisionCategory3D.All;
        }

        protected override void Update(TimeSpan gameTime)
        {
            Vector3 position = this.transform.Position;
            Vector3 forward = this.transform.Forward;
            forward.Normalize();
            Ray ray = new Ray(position, forward);

            if (this.All)
            {
                List<HitResult3D> results = new List<HitResult3D>();
                // A new list is made on every update, so results never carry over between frames.
                this.Managers.PhysicManager3D.RayCastAll(ref ray, this.Distance, results, this.Mask);
                foreach (HitResult3D hit in results)
                {
                    this.DrawHit(hit);
                }
            }
            else
            {
                HitResult3D hit = this.Managers.PhysicManager3D.RayCast(ref ray, this.Distance, this.Mask);
                this.DrawHit(hit);
            }

            if (this.Managers.RenderManager is RenderManager manager)
            {
                manager.LineBatch3D.DrawLine(position, ray.GetPoint(this.Distance), Color.Blue);
            }
        }

        private void DrawHit(HitResult3D hit)
        {
            if (hit.Succeeded)
            {
                // Force starts at zero, so pushing bodies stays off until it is given a positive
                // value.
                if (this.Force > 0 && hit.PhysicBody is IRigidBody3D)
                {
                    RigidBody3D body = (hit.PhysicBody.BodyComponent as RigidBody3D);
                    body.ApplyForceAtPosition(this.transform.Forward * this.Force, hit.Point);
                }

                if (this.Managers.RenderManager is RenderManager manager)
                {
                    LineBatch3D lineBatch3D = manager.LineBatch3D;
                    lineBatch3D.DrawPoint(hit.Point, 0.1f, Color.Red);
                    lineBatch3D.DrawLine(hit.Point, hit.Point + (hit.Normal * 0.3f), Color.Yellow);
                }
            }
        }
    }
}
