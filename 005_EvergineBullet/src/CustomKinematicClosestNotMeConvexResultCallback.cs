/*
 * Filters convex sweep hits before the closest-hit logic of ClosestConvexResultCallback sees them.
 * It rejects the sweeping object itself, objects with no contact response, and surfaces whose
 * normal leans too far from the up direction. A rejected hit returns 1.0, so only accepted hits
 * can become the closest.
 */
using BulletSharp;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public class CustomKinematicClosestNotMeConvexResultCallback : ClosestConvexResultCallback
    {
        private static Vector3 zero = new Vector3(0, 0, 0);
        private CollisionObject _me;
        private Vector3 _up;
        private float _minSlopeDot;

        public CustomKinematicClosestNotMeConvexResultCallback(CollisionObject me, Vector3 up, float minSlopeDot)
            : base(ref zero, ref zero)
        {
            this._me = me;
            this._up = up;
            this._minSlopeDot = minSlopeDot;
        }

        public override float AddSingleResult(ref LocalConvexResult convexResult, bool normalInWorldSpace)
        {
            if (convexResult.HitCollisionObject == this._me)
            {
                return 1.0f;
            }

            // Ignore result if the object has no contact response
            if (!convexResult.HitCollisionObject.HasContactResponse)
            {
                return 1.0f;
            }

            // Bullet may report the normal in the hit object's local frame. Rotating it by that
            // object's world basis puts it in the same space as up, so the dot product below is
            // meaningful.
            Vector3 hitNormalWorld;
            if (normalInWorldSpace)
            {
                hitNormalWorld = convexResult.HitNormalLocal;
            }
            else
            {
                // Need to transform normal into worldspace
                hitNormalWorld = Vector3.TransformCoordinate(convexResult.HitNormalLocal, convexResult.HitCollisionObject.WorldTransform.Basis);
            }

            // For unit vectors, this dot product is the cosine of the angle between up and the
            // normal. With minSlopeDot 0.7, a normal 60 degrees from up gives 0.5 and is rejected.
            float dotUp = 0;
            Vector3.Dot(ref this._up, ref hitNormalWorld, out dotUp);
            if (dotUp < this._minSlopeDot)
            {
                return 1.0f;
            }

            return base.AddSingleResult(ref convexResult, normalInWorldSpace);
        }
    }
}
