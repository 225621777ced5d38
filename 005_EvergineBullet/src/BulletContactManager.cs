/*
 * Turns the native world's manifold list into collision events each step. Slot i of the managed
 * array keeps its manifold state between calls, so begin, update and end events come from
 * comparing each slot's previous contact count with the new one. Slots beyond the new count are
 * reset, which ends their collisions and returns their collision infos to the shared pool.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Framework;

namespace Evergine.Bullet
{
    public class BulletContactManager : DisposableObject
    {
        private const int DefaultManifoldArraySize = 32;

        private readonly BulletPhysicManager3D physicManager;
        private BulletManifold[] manifolds;
        private int numManifolds;

        public readonly BulletCollisionInfoPool CollisionInfoPool;

        public BulletContactManager(BulletPhysicManager3D physicManager)
        {
            this.physicManager = physicManager;
            this.CollisionInfoPool = new BulletCollisionInfoPool(physicManager);
            manifolds = new BulletManifold[DefaultManifoldArraySize];
        }

        public unsafe void ProcessCollisions()
        {
            // The native call returns a pointer to its manifold array and its count; the span
            // reads that memory directly without copying.
            this.physicManager.World.GetManifolds(out nint manifoldsPoint, out int numManifolds);
            // A null pointer leaves every slot and numManifolds unchanged, so no collisions are
            // ended that step.
            if (manifoldsPoint != IntPtr.Zero)
            {
                var internalManifolds = new Span<BulletManifoldInternal>((void*)manifoldsPoint, numManifolds);
                // Must run before the loops below, which index manifolds up to numManifolds.
                ArrayHelpers.EnsureCapacityPo2(ref manifolds, numManifolds);

                if (this.numManifolds > numManifolds)
                {
                    // Example: 5 manifolds last step and 3 now resets slots 3 and 4, firing end
                    // events for any that had contacts.
                    for (int i = numManifolds; i < this.numManifolds; ++i)
                    {
                        this.manifolds[i].Reset(this);
                    }
                }

                for (int i = 0; i < numManifolds; i++)
                {
                    // Called on the array element itself, so the struct's changes stay in the
                    // array.
                    this.manifolds[i].SetData(ref internalManifolds[i], this);
                }

                this.numManifolds = numManifolds;
            }
        }

        protected override void Destroy()
        {
            this.CollisionInfoPool.Clear();
        }
    }
}
