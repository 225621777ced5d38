/*
 * Runs a Bullet discrete dynamics world behind the engine's 3D physics manager API. Engine lengths
 * are multiplied by PhysicWorldResolution going into the world, and results are divided by it
 * coming back. OnAttached builds the world, the debug drawer and the contact manager. Update steps
 * the world, adds bodies created during the step, processes collisions, breaks joints whose
 * impulse reached their threshold and draws debug output. The factories for bodies, primitive
 * colliders, joints and actions throw NotSupportedException for types they do not know. Ray casts
 * and convex sweeps give HitResult3D values and contact tests give ContactPoint3D values, all in
 * engine units.
 */
using System;
using System.Collections.Generic;
using BulletSharp;
using Evergine.Framework.Graphics;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    /// <summary>
    /// Physics manager backed by a Bullet dynamics world. Engine lengths are multiplied by
    /// PhysicWorldResolution on the way in and divided on the way out.
    /// </summary>
    public class BulletPhysicManager3D : PhysicManager3D
    {
        /// <summary>
        /// Bodies created while IsLocked is true. After the step, Update regenerates and adds each
        /// one, then clears the list so no body is added twice.
        /// </summary>
        private readonly List<BulletPhysicBody3D> pendingBodies = new List<BulletPhysicBody3D>();
        /// <summary>
        /// Joints polled after every step. RegisterBreakableJoint lists each joint once. A broken
        /// joint stays listed but is skipped afterwards, because its constraint is disabled.
        /// </summary>
        private readonly List<BulletJoint3D> breakableJoints = new List<BulletJoint3D>();
        private BulletContactManager contactManager;
        private BulletDebugDraw3D debugDraw;
        /// <summary>
        /// Gravity in engine units; the world receives it multiplied by PhysicWorldResolution.
        /// </summary>
        private Vector3 gravity = new Vector3(0, -9.8f, 0);

        /// <summary>
        /// Null before OnAttached and after OnDetached; Update returns early while it is null.
        /// </summary>
        internal DiscreteDynamicsWorld World;

        /// <summary>
        /// True while the world steps; bodies created meanwhile are built after the step.
        /// </summary>
        internal bool IsLocked;

        /// <summary>
        /// Scale from engine units to Bullet units. With 10, gravity (0, -9.8, 0) is passed to the
        /// world as (0, -98, 0). The world gravity is only rescaled on attach or when Gravity is
        /// set, not when this property changes.
        /// </summary>
        public float PhysicWorldResolution { get; set; } = 1;

        /// <summary>
        /// Upper bound on fixed steps per StepSimulation call; Bullet carries leftover time over to
        /// the next call.
        /// </summary>
        public int MaxSubSteps { get; set; } = 1;

        /// <summary>
        /// Length in seconds of each Bullet step. With 1/60, a 40 ms frame holds two full steps,
        /// but the default MaxSubSteps of 1 runs only one.
        /// </summary>
        public float FixedTimeStep { get; set; } = 1f / 60f;

        /// <summary>
        /// The drawer OnAttached installs on the world; Update only calls DebugDrawWorld while it
        /// is active.
        /// </summary>
        public BulletDebugDraw3D DebugDraw => this.debugDraw;

        public override Vector3 Gravity
        {
            get => this.gravity;
            set
            {
                this.gravity = value;
                if (this.World != null)
                {
                    // Before attach only the field changes, and OnAttached applies it scaled, so a
                    // gravity set early is kept.
                    this.World.Gravity = value * this.PhysicWorldResolution;
                }
            }
        }

        protected override bool OnAttached()
        {
            // The same configuration is given to both the dispatcher and the world.
            var configuration = new DefaultCollisionConfiguration();
            this.World = new DiscreteDynamicsWorld(new CollisionDispatcher(configuration), new DbvtBroadphase(), new SequentialImpulseConstraintSolver(), configuration)
            {
                Gravity = this.gravity * this.PhysicWorldResolution,
            };
            this.debugDraw = new BulletDebugDraw3D() { Simulation3D = this };
            this.World.DebugDrawer = this.debugDraw;
            // Created after World is assigned; OnDetached disposes it before the world.
            this.contactManager = new BulletContactManager(this);
            return base.OnAttached();
        }

        protected override void OnDetached()
        {
            // The base detach runs first, then the contact manager and the world are disposed.
            // World is set to null so that a later Update does nothing.
            base.OnDetached();
            this.contactManager?.Dispose();
            this.World?.Dispose();
            this.World = null;
        }

        public override void Update(TimeSpan gameTime)
        {
            if (this.World == null)
            {
                return;
            }

            // While IsLocked is set, CreatePhysicBody also queues each new body for the loop
            // below.
            this.IsLocked = true;
            this.World.StepSimulation((float)gameTime.TotalSeconds, this.MaxSubSteps, this.FixedTimeStep);
            this.IsLocked = false;

            // Bodies created during the step were activated without a native object, so they join
            // the world once it exists.
            foreach (var body in this.pendingBodies)
            {
                body.RegenerateBody();
                body.AddToWorld();
            }

            this.pendingBodies.Clear();

            // Collisions are processed after queued bodies have joined the world and before joints
            // are checked.
            this.contactManager.ProcessCollisions();

            // Iterating a copy lets the list change while FireOnBroke runs without breaking the
            // loop.
            foreach (var joint in this.breakableJoints.ToArray())
            {
                var constraint = joint.Joint;
                // A joint breaks once the absolute applied impulse reaches its threshold. With a
                // threshold of 50, an impulse of -60 breaks it and 49 does not. Disabling the
                // constraint keeps it from firing again.
                if (constraint.IsEnabled && Math.Abs(constraint.AppliedImpulse) >= constraint.BreakingImpulseThreshold)
                {
                    constraint.IsEnabled = false;
                    joint.FireOnBroke(constraint.AppliedImpulse);
                }
            }

            if (this.debugDraw.IsActive)
            {
                this.World.DebugDrawWorld();
            }
        }

        /// <summary>
        /// Builds the Bullet body matching the definition's type but does not add it to the world;
        /// AddPhysicBody does that. The result is cast to T, so an incompatible T throws
        /// InvalidCastException.
        /// </summary>
        public override T CreatePhysicBody<T, K>(K bodyDefinition)
        {
            BulletPhysicBody3D body = bodyDefinition switch
            {
                RigidBodyDef3D rigid => new BulletRigidBody3D(this, rigid),
                StaticBodyDef3D fixedBody => new BulletStaticBody3D(this, fixedBody),
                GhostBodyDef3D ghost => new BulletGhostBody3D(this, ghost),
                _ => throw new NotSupportedException($"{bodyDefinition.GetType().Name} has no Bullet body"),
            };

            // During a step the body is queued, so Update regenerates it and adds it once the step
            // is over.
            if (this.IsLocked)
            {
                this.pendingBodies.Add(body);
            }

            return (T)(object)body;
        }

        /// <summary>
        /// Bodies that are not Bullet bodies are ignored, here and in RemovePhysicBody.
        /// </summary>
        public override void AddPhysicBody(IPhysicBody3D body)
        {
            (body as BulletPhysicBody3D)?.AddToWorld();
        }

        public override void RemovePhysicBody(IPhysicBody3D body)
        {
            (body as BulletPhysicBody3D)?.RemoveFromWorld();
        }

        /// <summary>
        /// The collider is picked by exact interface type, so a concrete collider class or any
        /// other interface throws NotSupportedException.
        /// </summary>
        public override T CreateColliderShape<T>()
        {
            BulletCollider3D collider;
            if (typeof(T) == typeof(IBoxColliderShape3D))
            {
                collider = new BulletBoxCollider3D();
            }
            else if (typeof(T) == typeof(ISphereColliderShape3D))
            {
                collider = new BulletSphereCollider3D();
            }
            else if (typeof(T) == typeof(ICapsuleColliderShape3D))
            {
                collider = new BulletCapsuleCollider3D();
            }
            else if (typeof(T) == typeof(ICylinderColliderShape3D))
            {
                collider = new BulletCylinderCollider3D();
            }
            else if (typeof(T) == typeof(IConeColliderShape3D))
            {
                collider = new BulletConeCollider3D();
            }
            else
            {
                throw new NotSupportedException($"{typeof(T).Name} has no Bullet collider");
            }

            // Each primitive collider is tied to this manager before it is returned.
            collider.Simulation3D = this;
            return (T)(object)collider;
        }

        /// <summary>
        /// A convex request builds a convex hull from the mesh, otherwise a triangle mesh is built.
        /// For a reference type T, the failure case returns null.
        /// </summary>
        public override T CreateColliderShape<T>(Mesh mesh, bool isConvex)
        {
            BulletCollider3D collider = isConvex ? new BulletConvexHullCollider3D(mesh) : new BulletMeshCollider3D(mesh);
            if (collider.InternalCollider == null)
            {
                // No shape could be built from the mesh (no index buffer or another position
                // format), so it gets no collider, like a mesh without primitives.
                return default;
            }

            collider.Simulation3D = this;
            ((IMeshColliderShape3D)collider).Convex = isConvex;
            return (T)(object)collider;
        }

        /// <summary>
        /// Supports point-to-point and slider definitions. Breakable joints are tracked through
        /// RegisterBreakableJoint, not here.
        /// </summary>
        public override T CreateJoint<T, K>(K jointDef)
        {
            BulletJoint3D joint = jointDef switch
            {
                PointToPointJointDef3D pointToPoint => new BulletPointToPointJoint3D(this, pointToPoint),
                SliderJointDef3D slider => new BulletSliderJoint3D(this, slider),
                _ => throw new NotSupportedException($"{jointDef.GetType().Name} has no Bullet joint"),
            };

            return (T)(object)joint;
        }

        public override T CreatePhysicAction<T>(IPhysicBody3D body, float stepHeight)
        {
            if (typeof(T) != typeof(ICharacterController3D))
            {
                throw new NotSupportedException($"{typeof(T).Name} has no Bullet action");
            }

            // The body is cast with as, so a body that is not a ghost body reaches the controller
            // as null.
            return (T)(object)new BulletCharacterController3D(this, body as BulletGhostBody3D, stepHeight);
        }

        public override void RemovePhysicAction(IPhysicAction3D action)
        {
            if (action is BulletPhysicAction3D bulletAction)
            {
                // The action is removed from the simulation before its wrapper is disposed.
                bulletAction.DestroyAction();
                bulletAction.Dispose();
            }
        }

        /// <summary>
        /// The Contains check keeps a joint from being listed twice, so it is checked, and can
        /// fire, at most once per Update.
        /// </summary>
        internal void RegisterBreakableJoint(BulletJoint3D joint)
        {
            if (!this.breakableJoints.Contains(joint))
            {
                this.breakableJoints.Add(joint);
            }
        }

        internal void UnregisterBreakableJoint(BulletJoint3D joint)
        {
            this.breakableJoints.Remove(joint);
        }

        /// <summary>
        /// Tests the segment from the ray position to position plus Direction × maxDistance.
        /// Direction is not normalized here, so with direction (0, 0, 2) and maxDistance 100 the
        /// segment ends at z 200. The filter group is every category and the mask is
        /// collisionCategories. A miss returns the default result, whose Succeeded is false.
        /// </summary>
        public override HitResult3D RayCast(ref Ray ray, float maxDistance, CollisionCategory3D collisionCategories = CollisionCategory3D.All)
        {
            this.GetRaySegment(ref ray, maxDistance, out var from, out var to);
            var callback = new ClosestRayResultCallback(ref from, ref to)
            {
                CollisionFilterGroup = (int)CollisionCategory3D.All,
                CollisionFilterMask = (int)collisionCategories,
            };
            this.World.RayTestRef(ref from, ref to, callback);

            if (!callback.HasHit)
            {
                return default(HitResult3D);
            }

            // The hit fraction is the hit's position along the segment, from 0 to 1. ToHitResult
            // divides the point back into engine units.
            return this.ToHitResult(callback.CollisionObject, callback.LocalShapeInfo, callback.HitPointWorld, callback.HitNormalWorld, callback.ClosestHitFraction);
        }

        /// <summary>
        /// Appends one result per hit, in the order the Bullet callback collected them, without
        /// clearing results first.
        /// </summary>
        public override void RayCastAll(ref Ray ray, float maxDistance, ICollection<HitResult3D> results, CollisionCategory3D collisionCategories = CollisionCategory3D.All)
        {
            this.GetRaySegment(ref ray, maxDistance, out var from, out var to);
            var callback = new AllHitsRayResultCallback(from, to)
            {
                CollisionFilterGroup = (int)CollisionCategory3D.All,
                CollisionFilterMask = (int)collisionCategories,
            };
            this.World.RayTestRef(ref from, ref to, callback);

            for (int i = 0; i < callback.CollisionObjects.Count; i++)
            {
                results.Add(this.ToHitResult(callback.CollisionObjects[i], callback.LocalShapeInfos[i], callback.HitPointWorld[i], callback.HitNormalWorld[i], callback.HitFractions[i]));
            }
        }

        /// <summary>
        /// Only Bullet colliders that yield a convex shape can be swept; any other shape returns a
        /// miss instead of throwing.
        /// </summary>
        public override HitResult3D ConvexSweepTest(IColliderShape3D colliderShape, ref Matrix4x4 from, ref Matrix4x4 to, CollisionCategory3D collisionCategories = CollisionCategory3D.All)
        {
            var shape = (colliderShape as BulletCollider3D)?.GetConvexShape()?.InternalShape as ConvexShape;
            if (shape == null)
            {
                return default(HitResult3D);
            }

            // Start and end are scaled copies, so the caller's matrices keep their engine-unit
            // translations.
            this.GetSweepFrames(from, to, out var start, out var end);
            var startPosition = start.Translation;
            var endPosition = end.Translation;
            var callback = new ClosestConvexResultCallback(ref startPosition, ref endPosition)
            {
                CollisionFilterGroup = (int)CollisionCategory3D.All,
                CollisionFilterMask = (int)collisionCategories,
            };
            this.World.ConvexSweepTestRef(shape, ref start, ref end, callback);

            if (!callback.HasHit)
            {
                return default(HitResult3D);
            }

            return this.ToHitResult(callback.HitCollisionObject, callback.LocalShapeInfo, callback.HitPointWorld, callback.HitNormalWorld, callback.ClosestHitFraction);
        }

        public override void ConvexSweepTestAll(IColliderShape3D colliderShape, ref Matrix4x4 from, ref Matrix4x4 to, ICollection<HitResult3D> results, CollisionCategory3D collisionCategories = CollisionCategory3D.All)
        {
            var shape = (colliderShape as BulletCollider3D)?.GetConvexShape()?.InternalShape as ConvexShape;
            if (shape == null)
            {
                return;
            }

            this.GetSweepFrames(from, to, out var start, out var end);
            // Unlike the single sweep, each hit is added to results from inside the callback as
            // Bullet reports it.
            var callback = new AllHitsConvexResultCallback(this, results)
            {
                CollisionFilterGroup = (int)CollisionCategory3D.All,
                CollisionFilterMask = (int)collisionCategories,
            };
            this.World.ConvexSweepTestRef(shape, ref start, ref end, callback);
        }

        public override bool PointTest(IColliderShape3D colliderShape, ref Vector3 position)
        {
            // Colliders that are not Bullet colliders report false. The position is passed on in
            // engine units.
            return colliderShape is BulletCollider3D collider && collider.PointTest(ref position);
        }

        public override bool PointTest(IPhysicBody3D body, ref Vector3 position)
        {
            // Returns true as soon as any collider contains the point; a body with no colliders
            // returns false.
            foreach (var shape in body.ColliderShapes)
            {
                if (this.PointTest(shape, ref position))
                {
                    return true;
                }
            }

            return false;
        }

        public override int ContactTest(IPhysicBody3D body, ICollection<ContactPoint3D> resultsOutput)
        {
            // The body must be a Bullet body, or the cast throws. Passing null colliders keeps
            // every contact of the body.
            var bulletBody = (BulletPhysicBody3D)body;
            var callback = new ContactCallback(this, bulletBody, null, null, resultsOutput);
            this.World.ContactTest(bulletBody.physicBody, callback);
            // Count is the number of contact points added to resultsOutput during this call.
            return callback.Count;
        }

        public override int ContactPairTest(IPhysicBody3D bodyA, IPhysicBody3D bodyB, IColliderShape3D colliderA, IColliderShape3D colliderB, ICollection<ContactPoint3D> resultsOutput)
        {
            var bulletBodyA = (BulletPhysicBody3D)bodyA;
            var bulletBodyB = (BulletPhysicBody3D)bodyB;
            // Non-null colliderA and colliderB restrict the results to contacts between those two
            // colliders.
            var callback = new ContactCallback(this, bulletBodyA, colliderA, colliderB, resultsOutput);
            this.World.ContactPairTest(bulletBodyA.physicBody, bulletBodyB.physicBody, callback);
            return callback.Count;
        }

        private void GetRaySegment(ref Ray ray, float maxDistance, out Vector3 from, out Vector3 to)
        {
            // With resolution 10, a ray at (1, 0, 0) along +X with maxDistance 5 gives from (10,
            // 0, 0) and to (60, 0, 0).
            from = ray.Position * this.PhysicWorldResolution;
            to = (ray.Position + (ray.Direction * maxDistance)) * this.PhysicWorldResolution;
        }

        private void GetSweepFrames(Matrix4x4 from, Matrix4x4 to, out Matrix4x4 start, out Matrix4x4 end)
        {
            start = from;
            end = to;
            // Only the translations are scaled; the rotation parts carry no length.
            start.Translation *= this.PhysicWorldResolution;
            end.Translation *= this.PhysicWorldResolution;
        }

        private HitResult3D ToHitResult(CollisionObject collisionObject, LocalShapeInfo shapeInfo, Vector3 point, Vector3 normal, float fraction)
        {
            // UserObject holds the wrapper body; any other object leaves PhysicBody and Collider
            // null.
            var body = collisionObject.UserObject as BulletPhysicBody3D;
            return new HitResult3D()
            {
                Succeeded = true,
                Point = point / this.PhysicWorldResolution,
                Normal = normal,
                HitFraction = fraction,
                TriangleIndex = shapeInfo.TriangleIndex,
                PhysicBody = body,
                Collider = GetHitCollider(body, shapeInfo.ShapePart, shapeInfo.TriangleIndex),
            };
        }

        /// <summary>
        /// A compound reports the child slot of a convex child as the triangle index with a
        /// negative part; the child's native shape names its collider.
        /// </summary>
        private static IColliderShape3D GetHitCollider(BulletPhysicBody3D body, int shapePart, int index)
        {
            // A null body gives null. A compound hit with a negative part and an in-range index
            // returns that child's collider; for example, part -1 and index 2 of a three-child
            // compound give the third child's collider. Every other hit, including an out-of-range
            // index, returns the body's own collider.
            if (body?.collider is BulletCompoundCollider3D compound && shapePart < 0 && index >= 0 && index < compound.Shape.NumChildShapes)
            {
                return compound.Shape.GetChildShape(index).UserObject as BulletCollider3D;
            }

            return body?.collider;
        }

        private sealed class AllHitsConvexResultCallback : ConvexResultCallback
        {
            private readonly BulletPhysicManager3D manager;
            private readonly ICollection<HitResult3D> results;

            public AllHitsConvexResultCallback(BulletPhysicManager3D manager, ICollection<HitResult3D> results)
            {
                this.manager = manager;
                this.results = results;
            }

            public override float AddSingleResult(ref LocalConvexResult convexResult, bool normalInWorldSpace)
            {
                // When Bullet reports the normal in local space, it is rotated into world space by
                // the hit object's transform.
                var normal = normalInWorldSpace
                    ? convexResult.HitNormalLocal
                    : Vector3.TransformNormal(convexResult.HitNormalLocal, convexResult.HitCollisionObject.WorldTransform);
                // Each hit goes through ToHitResult, so points come back in engine units.
                this.results.Add(this.manager.ToHitResult(convexResult.HitCollisionObject, convexResult.LocalShapeInfo, convexResult.HitPointLocal, normal, convexResult.HitFraction));

                // The closest fraction is kept, so every hit along the sweep is reported.
                return this.ClosestHitFraction;
            }
        }

        /// <summary>
        /// Collects contact points for ContactTest and ContactPairTest. It expresses each point
        /// from the side of the body under test and filters by the optional colliders.
        /// </summary>
        private sealed class ContactCallback : ContactResultCallback
        {
            private readonly BulletPhysicManager3D manager;
            private readonly BulletPhysicBody3D thisBody;
            private readonly IColliderShape3D thisCollider;
            private readonly IColliderShape3D otherCollider;
            private readonly ICollection<ContactPoint3D> results;

            public ContactCallback(BulletPhysicManager3D manager, BulletPhysicBody3D thisBody, IColliderShape3D thisCollider, IColliderShape3D otherCollider, ICollection<ContactPoint3D> results)
            {
                this.manager = manager;
                this.thisBody = thisBody;
                this.thisCollider = thisCollider;
                this.otherCollider = otherCollider;
                this.results = results;
            }

            public int Count { get; private set; }

            public override float AddSingleResult(ManifoldPoint cp, CollisionObjectWrapper colObj0Wrap, int partId0, int index0, CollisionObjectWrapper colObj1Wrap, int partId1, int index1)
            {
                // The body under test may come as either object of the pair.
                bool swap = colObj0Wrap.CollisionObject.UserObject != this.thisBody;
                var bodyA = colObj0Wrap.CollisionObject.UserObject as BulletPhysicBody3D;
                var bodyB = colObj1Wrap.CollisionObject.UserObject as BulletPhysicBody3D;
                // A negative part id means the index names the child shape: part -1 with index 3
                // picks collider 3, while part 2 picks collider 2.
                var colliderA = bodyA?.GetColliderShapeByIndex(partId0 < 0 ? index0 : partId0);
                var colliderB = bodyB?.GetColliderShapeByIndex(partId1 < 0 ? index1 : partId1);
                var thisHit = swap ? colliderB : colliderA;
                var otherHit = swap ? colliderA : colliderB;

                // A null filter collider accepts any collider on that side; a mismatch drops the
                // point.
                if ((this.thisCollider != null && thisHit != this.thisCollider) || (this.otherCollider != null && otherHit != this.otherCollider))
                {
                    return 0;
                }

                // Distances and positions are divided back into engine units. The normal is unit
                // length and is not scaled, but it is negated when the sides are swapped so it is
                // given relative to the body under test.
                float resolution = this.manager.PhysicWorldResolution;
                this.results.Add(new ContactPoint3D()
                {
                    Distance = cp.Distance / resolution,
                    Normal = swap ? -cp.NormalWorldOnB : cp.NormalWorldOnB,
                    PositionOnThis = (swap ? cp.PositionWorldOnB : cp.PositionWorldOnA) / resolution,
                    PositionOnOther = (swap ? cp.PositionWorldOnA : cp.PositionWorldOnB) / resolution,
                    ThisCollider = thisHit?.ColliderComponent,
                    OtherCollider = otherHit?.ColliderComponent,
                });
                // Only accepted points are counted, so Count can be lower than the number of
                // contacts Bullet reports.
                this.Count++;
                return 0;
            }
        }
    }
}
