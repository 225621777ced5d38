/*
 * Ray test callback that ignores hits on one given collision object and passes every other hit to
 * ClosestRayResultCallback. The closest hit kept is therefore the nearest one that excludes that
 * object.
 */
using BulletSharp;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public class CustomKinematicClosestNotMeRayResultCallback : ClosestRayResultCallback
    {
        private static Vector3 zero = new Vector3(0, 0, 0);
        private CollisionObject _me;

        public CustomKinematicClosestNotMeRayResultCallback(CollisionObject me)
            : base(ref zero, ref zero)
        {
            this._me = me;
        }

        public override float AddSingleResult(ref LocalRayResult rayResult, bool normalInWorldSpace)
        {
            if (rayResult.CollisionObject == this._me)
            {
                // Returning 1.0 drops this hit without narrowing the ray.
                return 1.0f;
            }

            return base.AddSingleResult(ref rayResult, normalInWorldSpace);
        }
    }
}
