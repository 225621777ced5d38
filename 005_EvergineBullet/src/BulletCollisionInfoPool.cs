/*
 * Pools collision info objects so manifolds can borrow and return them each physics step instead
 * of allocating new ones.
 */
using Evergine.Common.Helpers;

namespace Evergine.Bullet
{
    public class BulletCollisionInfoPool : ObjectPool<BulletCollisionInfo3D>
    {
        public BulletCollisionInfoPool(BulletPhysicManager3D physicManager)
            : base(new DefaultCollisionInfoPolicy(physicManager))
        {
        }

        private class DefaultCollisionInfoPolicy : IPooledObjectPolicy<BulletCollisionInfo3D>
        {
            private readonly BulletPhysicManager3D physicManager;

            public DefaultCollisionInfoPolicy(BulletPhysicManager3D physicManager)
            {
                this.physicManager = physicManager;
            }

            /// <summary>
            /// New instances get the physic manager here; it is never cleared, so pooled objects
            /// stay bound to the same manager.
            /// </summary>
            public BulletCollisionInfo3D Create() =>
                new BulletCollisionInfo3D()
                {
                    physicManager = this.physicManager
                };

            /// <summary>
            /// Clears only the body references and swap flag; the manifold rewrites id, count and
            /// state when it takes the object again. Returning true keeps every object in the pool.
            /// </summary>
            public bool Return(BulletCollisionInfo3D obj)
            {
                obj.Reset(null, null, false);
                return true;
            }
        }
    }
}
