/*
 * Wraps a native empty shape that has no dimensions and never offers a convex shape, so a
 * compound's convex search skips it.
 */
using BulletSharp;
using Evergine.Framework.Physics3D;

namespace Evergine.Bullet
{
    public sealed class BulletEmptyCollider3D : BulletCollider3D<EmptyShape>
    {
        public BulletEmptyCollider3D()
        {
            this.Shape = new EmptyShape
            {
                UserObject = this
            };
        }

        internal override BulletCollider3D GetConvexShape()
        {
            return null;
        }

        protected override void InternalRefreshShapeDimension()
        {
        }
    }
}
