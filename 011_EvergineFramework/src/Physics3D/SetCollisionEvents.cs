/*
 * Listens to the physics body's begin, update and end collision events and turns them into debug
 * drawings. Begin and update events mark the other body's position with a yellow point. They also
 * store one line per contact, from the contact point on the other body along its normal: red on
 * begin, blue on update. An end event stores a yellow line along this body's forward direction.
 * Stored lines are drawn on every update and dropped when the next update event clears them, or
 * after each draw if Clear is set.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Physics3D
{
    public class SetCollisionEvents : Behavior
    {
        [BindComponent(false)]
        public PhysicBody3D PhysicBody;

        public bool Clear { get; set; }

        private List<Line> contacts = new List<Line>();

        private List<ContactPoint3D> contactList = new List<ContactPoint3D>();

        public SetCollisionEvents()
        {
            this.Clear = false;
        }

        protected override bool OnAttached()
        {
            // Subscribing here and unsubscribing the same handlers in OnDetached keeps the event
            // wiring balanced across attach and detach cycles.
            this.PhysicBody.BeginCollision += this.RigidBody3D_BeginCollision;
            this.PhysicBody.UpdateCollision += this.RigidBody3D_UpdateCollision;
            this.PhysicBody.EndCollision += this.RigidBody3D_EndCollision;

            return base.OnAttached();
        }

        protected override void OnDetached()
        {
            this.PhysicBody.BeginCollision -= this.RigidBody3D_BeginCollision;
            this.PhysicBody.UpdateCollision -= this.RigidBody3D_UpdateCollision;
            this.PhysicBody.EndCollision -= this.RigidBody3D_EndCollision;
            base.OnDetached();
        }

        private void RigidBody3D_BeginCollision(object sender, CollisionInfo3D collision)
        {
            Vector3 point = collision.OtherBody.Transform3D.Position;

            // Place a point at the other body position
            if (this.Managers.RenderManager is RenderManager manager)
            {
                // The point is drawn only in the frame the event fires, unlike the contact lines,
                // which stay in the list and are redrawn.
                manager.LineBatch3D.DrawPoint(point, 0.2f, Color.Yellow);
            }


            // Add to contacts the normals
            collision.GetContacts(this.contactList);
            foreach (ContactPoint3D item in this.contactList)
            {
                this.contacts.Add(new Line(item.PositionOnOther, item.PositionOnOther + item.Normal, Color.Red));
            }
        }

        private void RigidBody3D_EndCollision(object sender, CollisionInfo3D collision)
        {
            Vector3 point = collision.OtherBody.Transform3D.Position;

            // Place a point at the other body position
            if (this.Managers.RenderManager is RenderManager manager)
            {
                manager.LineBatch3D.DrawPoint(point, 0.2f, Color.Yellow);
            }

            // Draw vector forward
            Matrix4x4 worldTransform = this.PhysicBody.Transform3D.WorldTransform;
            // The line runs from the world transform's translation along its forward vector.
            this.contacts.Add(new Line(worldTransform.Translation, worldTransform.Translation + worldTransform.Forward, Color.Yellow));
        }

        private void RigidBody3D_UpdateCollision(object sender, CollisionInfo3D collision)
        {
            // Each update event replaces all stored lines, including red begin lines and yellow
            // end lines, with this event's blue contact lines.
            this.contacts.Clear();

            Vector3 point = collision.OtherBody.Transform3D.Position;

            // Place a point at the other body position
            if (this.Managers.RenderManager is RenderManager manager)
            {
                manager.LineBatch3D.DrawPoint(point, 0.2f, Color.Yellow);
            }

            // Add to contacts the normals
            collision.GetContacts(this.contactList);
            foreach (ContactPoint3D item in this.contactList)
            {
                this.contacts.Add(new Line(item.PositionOnOther, item.PositionOnOther + item.Normal, Color.Blue));
            }
        }

        protected override void Update(TimeSpan gameTime)
        {
            // Draw all the contacts
            foreach (Line item in this.contacts)
            {
                Line line = item;
                if (this.Managers.RenderManager is RenderManager manager)
                {
                    manager.LineBatch3D.DrawLine(ref line);
                }
            }

            // Clear is false by default, so lines persist until the next update collision event
            // replaces them.
            if (this.Clear)
            {
                this.contacts.Clear();
            }
        }
    }
}
