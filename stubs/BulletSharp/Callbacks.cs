// Plain stand-in: ray and convex-sweep result callbacks; the world fills them from tests computed for real.
using System;
using System.Collections.Generic;
using Evergine.Mathematics;

namespace BulletSharp
{
    [Flags]
    public enum CollisionFilterGroups
    {
        None = 0,
        DefaultFilter = 1,
        StaticFilter = 2,
        KinematicFilter = 4,
        DebrisFilter = 8,
        SensorTrigger = 16,
        CharacterFilter = 32,
        AllFilter = -1,
    }

    public struct LocalShapeInfo
    {
        public int ShapePart;
        public int TriangleIndex;
    }

    public struct LocalRayResult
    {
        public CollisionObject CollisionObject;
        public LocalShapeInfo LocalShapeInfo;
        public Vector3 HitNormalLocal;
        public float HitFraction;
    }

    public struct LocalConvexResult
    {
        public CollisionObject HitCollisionObject;
        public LocalShapeInfo LocalShapeInfo;
        public Vector3 HitNormalLocal;
        public Vector3 HitPointLocal;
        public float HitFraction;
    }

    public abstract class RayResultCallback : IDisposable
    {
        public float ClosestHitFraction { get; set; } = 1;

        public CollisionObject CollisionObject { get; set; }

        public int CollisionFilterGroup { get; set; } = (int)CollisionFilterGroups.DefaultFilter;

        public int CollisionFilterMask { get; set; } = (int)CollisionFilterGroups.AllFilter;

        public uint Flags { get; set; }

        public bool HasHit => this.CollisionObject != null;

        public virtual bool NeedsCollision(BroadphaseProxy proxy0)
        {
            return (proxy0.CollisionFilterGroup & this.CollisionFilterMask) != 0 &&
                   (this.CollisionFilterGroup & proxy0.CollisionFilterMask) != 0;
        }

        public abstract float AddSingleResult(ref LocalRayResult rayResult, bool normalInWorldSpace);

        /// <summary>
        /// Dispose does nothing in this stub, unlike BulletSharp, where it frees the native
        /// callback object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ClosestRayResultCallback : RayResultCallback
    {
        public ClosestRayResultCallback(ref Vector3 rayFromWorld, ref Vector3 rayToWorld)
        {
            this.RayFromWorld = rayFromWorld;
            this.RayToWorld = rayToWorld;
        }

        public Vector3 RayFromWorld { get; set; }

        public Vector3 RayToWorld { get; set; }

        public Vector3 HitNormalWorld { get; set; }

        public Vector3 HitPointWorld { get; set; }

        public LocalShapeInfo LocalShapeInfo { get; set; }

        public override float AddSingleResult(ref LocalRayResult rayResult, bool normalInWorldSpace)
        {
            this.ClosestHitFraction = rayResult.HitFraction;
            this.CollisionObject = rayResult.CollisionObject;
            this.LocalShapeInfo = rayResult.LocalShapeInfo;
            this.HitNormalWorld = normalInWorldSpace
                ? rayResult.HitNormalLocal
                : MathConv.TransformVector(rayResult.HitNormalLocal, this.CollisionObject.WorldTransform);
            this.HitPointWorld = Vector3.Lerp(this.RayFromWorld, this.RayToWorld, rayResult.HitFraction);
            return rayResult.HitFraction;
        }
    }

    public class AllHitsRayResultCallback : RayResultCallback
    {
        public AllHitsRayResultCallback(Vector3 rayFromWorld, Vector3 rayToWorld)
        {
            this.RayFromWorld = rayFromWorld;
            this.RayToWorld = rayToWorld;
        }

        public Vector3 RayFromWorld { get; set; }

        public Vector3 RayToWorld { get; set; }

        public List<CollisionObject> CollisionObjects { get; } = new List<CollisionObject>();

        public List<float> HitFractions { get; } = new List<float>();

        public List<Vector3> HitNormalWorld { get; } = new List<Vector3>();

        public List<Vector3> HitPointWorld { get; } = new List<Vector3>();

        public List<LocalShapeInfo> LocalShapeInfos { get; } = new List<LocalShapeInfo>();

        public override float AddSingleResult(ref LocalRayResult rayResult, bool normalInWorldSpace)
        {
            this.CollisionObject = rayResult.CollisionObject;
            this.CollisionObjects.Add(rayResult.CollisionObject);
            this.HitFractions.Add(rayResult.HitFraction);
            this.LocalShapeInfos.Add(rayResult.LocalShapeInfo);
            this.HitNormalWorld.Add(normalInWorldSpace
                ? rayResult.HitNormalLocal
                : MathConv.TransformVector(rayResult.HitNormalLocal, rayResult.CollisionObject.WorldTransform));
            this.HitPointWorld.Add(Vector3.Lerp(this.RayFromWorld, this.RayToWorld, rayResult.HitFraction));

            // The search is not shortened, so every hit along the ray is reported.
            return this.ClosestHitFraction;
        }
    }

    public abstract class ConvexResultCallback : IDisposable
    {
        public float ClosestHitFraction { get; set; } = 1;

        public int CollisionFilterGroup { get; set; } = (int)CollisionFilterGroups.DefaultFilter;

        public int CollisionFilterMask { get; set; } = (int)CollisionFilterGroups.AllFilter;

        public bool HasHit => this.ClosestHitFraction < 1;

        public virtual bool NeedsCollision(BroadphaseProxy proxy0)
        {
            return (proxy0.CollisionFilterGroup & this.CollisionFilterMask) != 0 &&
                   (this.CollisionFilterGroup & proxy0.CollisionFilterMask) != 0;
        }

        public abstract float AddSingleResult(ref LocalConvexResult convexResult, bool normalInWorldSpace);

        /// <summary>
        /// Also empty here, whereas BulletSharp's Dispose frees the native callback.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ClosestConvexResultCallback : ConvexResultCallback
    {
        public ClosestConvexResultCallback(ref Vector3 convexFromWorld, ref Vector3 convexToWorld)
        {
            this.ConvexFromWorld = convexFromWorld;
            this.ConvexToWorld = convexToWorld;
        }

        public Vector3 ConvexFromWorld { get; set; }

        public Vector3 ConvexToWorld { get; set; }

        public CollisionObject HitCollisionObject { get; set; }

        public Vector3 HitNormalWorld { get; set; }

        public Vector3 HitPointWorld { get; set; }

        public LocalShapeInfo LocalShapeInfo { get; set; }

        public override float AddSingleResult(ref LocalConvexResult convexResult, bool normalInWorldSpace)
        {
            this.ClosestHitFraction = convexResult.HitFraction;
            this.HitCollisionObject = convexResult.HitCollisionObject;
            this.LocalShapeInfo = convexResult.LocalShapeInfo;
            this.HitNormalWorld = normalInWorldSpace
                ? convexResult.HitNormalLocal
                : MathConv.TransformVector(convexResult.HitNormalLocal, this.HitCollisionObject.WorldTransform);
            this.HitPointWorld = convexResult.HitPointLocal;
            return convexResult.HitFraction;
        }
    }
}
