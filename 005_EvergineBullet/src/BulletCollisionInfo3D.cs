/*
 * Presents one Bullet contact manifold as an engine collision record seen from one of its two
 * bodies. The swap flag chooses the viewpoint: when set, this and other bodies trade places,
 * contact positions are exchanged and the normal is negated. Contacts are not cached; each
 * GetContact reads the point from the native world by manifold id and converts it from physics
 * world units back to engine units by dividing by PhysicWorldResolution. Instances are pooled, and
 * bodies, counts and state are refreshed by the owning manifold each step.
 */
using System;
using Evergine.Common.Helpers;
using BulletSharp;
using Evergine.Framework;
using Evergine.Framework.Physics3D;


namespace Evergine.Bullet
{
    public class BulletCollisionInfo3D : CollisionInfo3D
    {
        private const int MAX_CONTACTS_PER_MANIFOLD = 4;

        /// <summary>
        /// Unique id of temporal Bullet manifold
        /// </summary>
        public int ManifoldId;
        /// <summary>
        /// Set once by the pool policy at creation; GetContact needs it to reach the native world
        /// and the world resolution.
        /// </summary>
        internal BulletPhysicManager3D physicManager;
        internal CollisionInfo3DState state;

        private BulletPhysicBody3D bodyA;
        private BulletPhysicBody3D bodyB;
        /// <summary>
        /// False reports bodyA as ThisBody; true reports bodyB.
        /// </summary>
        private bool swap;

        public override int Id => this.ManifoldId;
        public override PhysicBody3D ThisBody => (swap ? this.bodyB : this.bodyA).BodyComponent;
        public override PhysicBody3D OtherBody => (swap ? this.bodyA : this.bodyB).BodyComponent;

        /// <summary>
        /// Gets the number of contacts in the current manifold
        /// </summary>
        internal int numContacts;
        public override int NumContacts => this.numContacts;
        public override CollisionInfo3DState State => this.state;

        internal void Reset(BulletPhysicBody3D bodyA, BulletPhysicBody3D bodyB, bool swap)
        {
            this.bodyA = bodyA;
            this.bodyB = bodyB;
            this.swap = swap;
        }

        public override unsafe bool GetContact(int index, out ContactPoint3D contact)
        {
            // Out-of-range indices, including any index when there are no contacts, give a default
            // contact and false rather than an error.
            if (index < 0 || index >= this.numContacts)
            {
                contact = default(ContactPoint3D);
                return false;
            }

            BulletContactPoint3D point = default(BulletContactPoint3D);
            // The native call writes straight into the stack struct through its address, so the
            // struct layout must match the native contact data.
            this.physicManager.World.GetManifoldContact(this.ManifoldId, index, (IntPtr)(&point));
            this.ConvertPoint(ref point, out contact);

            return true;
        }

        public override void GetContacts(ICollection<ContactPoint3D> contacts)
        {
            for (int i = 0; i < this.numContacts; i++)
            {
                if (this.GetContact(i, out var contact))
                {
                    contacts.Add(contact);
                }
            }
        }

        public override int GetContacts(ContactPoint3D[] contacts)
        {
            // Copies at most the array length, e.g. 4 contacts into a 2-element array copies and
            // returns 2.
            int count = Math.Min(this.numContacts, contacts.Length);
            for (int i = 0; i < count; i++)
            {
                this.GetContact(i, out contacts[i]);
            }

            return count;
        }

        private void ConvertPoint(ref BulletContactPoint3D bulletContact, out ContactPoint3D contact)
        {
            // Shape ids select the sub-collider inside each body, so contacts on compound bodies
            // report the exact child collider.
            var colliderA = bodyA.GetColliderShapeByIndex(bulletContact.ShapeIdA);
            var colliderB = bodyB.GetColliderShapeByIndex(bulletContact.ShapeIdB);

            if (!swap)
            {
                contact = new ContactPoint3D()
                {
                    Distance = bulletContact.ContactPoint3D.Distance / physicManager.PhysicWorldResolution,
                    Normal = bulletContact.ContactPoint3D.Normal,
                    PositionOnThis = bulletContact.ContactPoint3D.PositionOnThis / physicManager.PhysicWorldResolution,
                    PositionOnOther = bulletContact.ContactPoint3D.PositionOnOther / physicManager.PhysicWorldResolution,
                    ThisCollider = colliderA.ColliderComponent,
                    OtherCollider = colliderB.ColliderComponent
                };
                return;
            }

            // Swap
            contact = new ContactPoint3D()
            {
                Distance = bulletContact.ContactPoint3D.Distance / physicManager.PhysicWorldResolution,
                Normal = -bulletContact.ContactPoint3D.Normal,
                PositionOnThis = bulletContact.ContactPoint3D.PositionOnOther / physicManager.PhysicWorldResolution,
                PositionOnOther = bulletContact.ContactPoint3D.PositionOnThis / physicManager.PhysicWorldResolution,
                ThisCollider = colliderB.ColliderComponent,
                OtherCollider = colliderA.ColliderComponent
            };
        }
    }
}
