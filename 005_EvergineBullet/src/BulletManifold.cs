/*
 * Tracks one native manifold slot across physics steps and turns its contact count changes into
 * begin, update and end collision events. When the body pointers in a slot change, the old
 * collision is ended before the new bodies are looked up. Each body that opts into collision
 * processing gets its own pooled collision info, with swap set on the second so it views the
 * contact from bodyB. Being a struct, it must be mutated in place through its array slot.
 */
using System;
using Evergine.Framework;
using Evergine.Framework.Physics3D;
using BulletSharp;

namespace Evergine.Bullet
{
    public struct BulletManifold
    {
        public int Id;
        /// <summary>
        /// Native pointers kept only to notice when the slot holds a different body pair.
        /// </summary>
        private IntPtr bodyA;
        private IntPtr bodyB;

        public int NumContacts;
        public BulletPhysicBody3D BodyA;
        public BulletPhysicBody3D BodyB;
        public BulletCollisionInfo3D CollisionInfoA;
        public BulletCollisionInfo3D CollisionInfoB;

        public void SetData(ref BulletManifoldInternal manifoldInternal, BulletContactManager contactManager)
        {
            if (manifoldInternal.BodyA != bodyA || manifoldInternal.BodyB != bodyB)
            {
                // Reset current manifold if body pointers are different
                this.Reset(contactManager);
                bodyA = manifoldInternal.BodyA;
                bodyB = manifoldInternal.BodyB;
                // The native pointers are mapped back to managed collision objects whose
                // UserObject is the engine body wrapper.
                var collisionObjectA = (BulletSharp.CollisionObject)EvergineBulletHelpers.GetCollisionObjectFromPtr(manifoldInternal.BodyA);
                var collisionObjectB = (BulletSharp.CollisionObject)EvergineBulletHelpers.GetCollisionObjectFromPtr(manifoldInternal.BodyB);
                this.BodyA = collisionObjectA.UserObject as BulletPhysicBody3D;
                this.BodyB = collisionObjectB.UserObject as BulletPhysicBody3D;
            }

            // Reset the id of the new manifold
            this.Id = manifoldInternal.Id;

            // Process collisions
            var state = default(CollisionInfo3DState);
            // New count 0 after contacts means the collision ended; 0 after 0 leaves state at its
            // default value.
            if (manifoldInternal.NumContacts == 0)
            {
                if (this.NumContacts > 0)
                {
                    state = CollisionInfo3DState.Deleted; // collision ended
                }
            }
            else
            {
                // Contacts after none start a collision; contacts after contacts update it.
                state = this.NumContacts > 0 ? CollisionInfo3DState.Updated : CollisionInfo3DState.New;
            }
            this.ProcessCollisionInfo(manifoldInternal.NumContacts, contactManager, state);
        }

        private void ProcessCollisionInfo(int newNumContacts, BulletContactManager contactManager, CollisionInfo3DState state)
        {
            this.NumContacts = newNumContacts;

            // Bodies without a component, or with ProcessCollision off, get no collision info and
            // no events.
            if (this.BodyA?.BodyComponent?.ProcessCollision == true)
            {
                if (this.CollisionInfoA == null)
                {
                    // Borrowed from the pool only once per collision; later steps reuse it until
                    // Reset returns it.
                    this.CollisionInfoA = contactManager.CollisionInfoPool.Get();
                    this.CollisionInfoA.ManifoldId = this.Id;
                    this.CollisionInfoA.Reset(this.BodyA, this.BodyB, false);
                }

                this.CollisionInfoA.numContacts = this.NumContacts;
                this.CollisionInfoA.state = state;
                this.NotifyCollisionEvents(state, this.CollisionInfoA);
            }

            if (this.BodyB?.BodyComponent?.ProcessCollision == true)
            {
                if (this.CollisionInfoB == null)
                {
                    this.CollisionInfoB = contactManager.CollisionInfoPool.Get();
                    this.CollisionInfoB.ManifoldId = this.Id;
                    // Swap true makes this info report BodyB as ThisBody.
                    this.CollisionInfoB.Reset(this.BodyA, this.BodyB, true);
                }

                this.CollisionInfoB.numContacts = this.NumContacts;
                this.CollisionInfoB.state = state;
                this.NotifyCollisionEvents(state, this.CollisionInfoB);
            }
        }

        public void Reset(BulletContactManager contactManager)
        {
            // Finishes de collision
            if (this.NumContacts > 0)
            {
                this.ProcessCollisionInfo(0, contactManager, CollisionInfo3DState.Deleted);
            }

            this.Id = -1;
            this.bodyA = IntPtr.Zero;
            this.bodyB = IntPtr.Zero;
            this.BodyA = null;
            this.BodyB = null;
            this.NumContacts = 0;
            if (this.CollisionInfoA != null)
            {
                // Returned infos lose their body references in the pool policy, so nothing may
                // keep using them after Reset.
                contactManager.CollisionInfoPool.Return(this.CollisionInfoA);
                this.CollisionInfoA = null;
            }

            if (this.CollisionInfoB != null)
            {
                contactManager.CollisionInfoPool.Return(this.CollisionInfoB);
                this.CollisionInfoB = null;
            }
        }

        private void NotifyCollisionEvents(CollisionInfo3DState state, BulletCollisionInfo3D collisionInfo)
        {
            // Events go to the body this info treats as its own, which swap chooses.
            var thisBody = collisionInfo.ThisBody;
            switch (state)
            {
                case CollisionInfo3DState.New:
                    thisBody.FireBeginCollision(collisionInfo);
                    break;
                case CollisionInfo3DState.Updated:
                    thisBody.FireUpdateCollision(collisionInfo);
                    break;
                case CollisionInfo3DState.Deleted:
                    thisBody.FireEndCollision(collisionInfo);
                    break;
            }
        }
    }
}
