// Plain stand-in: the dynamics world holds objects, actions and constraints without integrating them (kinematic poses and actions are stepped); ray and convex sweep tests are computed for real.
using System;
using System.Collections.Generic;
using Evergine.Mathematics;

namespace BulletSharp
{
    public class CollisionConfiguration : IDisposable
    {
        /// <summary>
        /// Frees nothing here, whereas the BulletSharp classes release native Bullet memory in
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DefaultCollisionConfiguration : CollisionConfiguration
    {
    }

    public class Dispatcher : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class CollisionDispatcher : Dispatcher
    {
        public CollisionDispatcher(CollisionConfiguration collisionConfiguration)
        {
        }
    }

    public class BroadphaseInterface : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DbvtBroadphase : BroadphaseInterface
    {
    }

    public class ConstraintSolver : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class SequentialImpulseConstraintSolver : ConstraintSolver
    {
    }

    public interface IAction
    {
        void UpdateAction(CollisionWorld collisionWorld, float deltaTimeStep);

        void DebugDraw(DebugDraw debugDrawer);
    }

    public struct ManifoldPoint
    {
        public Vector3 PositionWorldOnA;
        public Vector3 PositionWorldOnB;
        public Vector3 NormalWorldOnB;
        public float Distance;
    }

    public class CollisionObjectWrapper
    {
        public CollisionObject CollisionObject { get; internal set; }

        public CollisionShape CollisionShape { get; internal set; }
    }

    public abstract class ContactResultCallback : IDisposable
    {
        public int CollisionFilterGroup { get; set; } = (int)CollisionFilterGroups.DefaultFilter;

        public int CollisionFilterMask { get; set; } = (int)CollisionFilterGroups.AllFilter;

        public abstract float AddSingleResult(ManifoldPoint cp, CollisionObjectWrapper colObj0Wrap, int partId0, int index0, CollisionObjectWrapper colObj1Wrap, int partId1, int index1);

        public void Dispose()
        {
        }
    }

    public class CollisionWorld : IDisposable
    {
        private readonly List<CollisionObject> objects = new List<CollisionObject>();

        public IReadOnlyList<CollisionObject> CollisionObjectArray => this.objects;

        public int NumCollisionObjects => this.objects.Count;

        public DebugDraw DebugDrawer { get; set; }

        public void AddCollisionObject(CollisionObject collisionObject, int collisionFilterGroup = (int)CollisionFilterGroups.DefaultFilter, int collisionFilterMask = (int)CollisionFilterGroups.AllFilter)
        {
            if (this.objects.Contains(collisionObject))
            {
                return;
            }

            collisionObject.BroadphaseHandle = new BroadphaseProxy
            {
                CollisionFilterGroup = collisionFilterGroup,
                CollisionFilterMask = collisionFilterMask,
                ClientObject = collisionObject,
            };
            this.objects.Add(collisionObject);
        }

        public void RemoveCollisionObject(CollisionObject collisionObject)
        {
            if (this.objects.Remove(collisionObject))
            {
                collisionObject.BroadphaseHandle = null;
            }
        }

        public void RayTest(Vector3 rayFromWorld, Vector3 rayToWorld, RayResultCallback resultCallback)
        {
            this.RayTestRef(ref rayFromWorld, ref rayToWorld, resultCallback);
        }

        /// <summary>
        /// Tests the segment against every object whose filter the callback accepts, reporting
        /// each hit nearer than the callback's current closest fraction.
        /// </summary>
        public void RayTestRef(ref Vector3 rayFromWorld, ref Vector3 rayToWorld, RayResultCallback resultCallback)
        {
            var from = new V3d(rayFromWorld);
            var to = new V3d(rayToWorld);
            foreach (var obj in this.objects.ToArray())
            {
                if (obj.CollisionShape == null || !resultCallback.NeedsCollision(obj.BroadphaseHandle))
                {
                    continue;
                }

                var world = Affine.From(obj.WorldTransform);
                obj.CollisionShape.GetAabb(world, out var min, out var max);
                if (!SegmentHitsBox(from, to, min, max))
                {
                    continue;
                }

                obj.CollisionShape.RayTest(world, from, to, (ref ShapeHit hit) =>
                {
                    if (hit.Fraction <= resultCallback.ClosestHitFraction)
                    {
                        var result = new LocalRayResult
                        {
                            CollisionObject = obj,
                            LocalShapeInfo = new LocalShapeInfo { ShapePart = hit.ShapePart, TriangleIndex = hit.TriangleIndex },
                            HitNormalLocal = hit.Normal.ToVector3(),
                            HitFraction = (float)hit.Fraction,
                        };
                        resultCallback.AddSingleResult(ref result, true);
                    }
                });
            }
        }

        /// <summary>
        /// allowedCcdPenetration is ignored here, unlike Bullet, which passes it on to each
        /// per-object sweep as the penetration allowed at the start.
        /// </summary>
        public void ConvexSweepTest(ConvexShape castShape, Matrix4x4 from, Matrix4x4 to, ConvexResultCallback resultCallback, float allowedCcdPenetration = 0)
        {
            this.ConvexSweepTestRef(castShape, ref from, ref to, resultCallback, allowedCcdPenetration);
        }

        /// <summary>
        /// Sweeps the shape from one pose to the other (translation only; the start orientation is
        /// kept) against every accepted object.
        /// </summary>
        public void ConvexSweepTestRef(ConvexShape castShape, ref Matrix4x4 from, ref Matrix4x4 to, ConvexResultCallback resultCallback, float allowedCcdPenetration = 0)
        {
            var castFrom = Affine.From(from);
            var delta = Affine.From(to).T - castFrom.T;
            castShape.GetAabb(castFrom, out var amin, out var amax);
            var smin = V3d.Min(amin, amin + delta);
            var smax = V3d.Max(amax, amax + delta);
            foreach (var obj in this.objects.ToArray())
            {
                if (obj.CollisionShape == null || !resultCallback.NeedsCollision(obj.BroadphaseHandle))
                {
                    continue;
                }

                var world = Affine.From(obj.WorldTransform);
                obj.CollisionShape.GetAabb(world, out var min, out var max);
                if (min.X > smax.X || min.Y > smax.Y || min.Z > smax.Z || max.X < smin.X || max.Y < smin.Y || max.Z < smin.Z)
                {
                    continue;
                }

                obj.CollisionShape.SweepTest(castShape, castFrom, delta, world, (ref ShapeHit hit) =>
                {
                    if (hit.Fraction <= resultCallback.ClosestHitFraction)
                    {
                        var result = new LocalConvexResult
                        {
                            HitCollisionObject = obj,
                            LocalShapeInfo = new LocalShapeInfo { ShapePart = hit.ShapePart, TriangleIndex = hit.TriangleIndex },
                            HitNormalLocal = hit.Normal.ToVector3(),
                            HitPointLocal = hit.Point.ToVector3(),
                            HitFraction = (float)hit.Fraction,
                        };
                        resultCallback.AddSingleResult(ref result, true);
                    }
                });
            }
        }

        /// <summary>
        /// Contact generation belongs to the dynamics, which this stand-in does not run: no contact
        /// is reported.
        /// </summary>
        public void ContactTest(CollisionObject colObj, ContactResultCallback resultCallback)
        {
        }

        /// <summary>
        /// Reports nothing here, unlike Bullet, which calls the callback for each contact point
        /// found between the two objects.
        /// </summary>
        public void ContactPairTest(CollisionObject colObjA, CollisionObject colObjB, ContactResultCallback resultCallback)
        {
        }

        /// <summary>
        /// Draws the bounds of every visible object.
        /// </summary>
        public void DebugDrawWorld()
        {
            var drawer = this.DebugDrawer;
            // Either mode draws only the bounding boxes here, whereas Bullet draws the shapes
            // themselves for DrawWireframe and the boxes only for DrawAabb.
            if (drawer == null || (drawer.DebugMode & (DebugDrawModes.DrawWireframe | DebugDrawModes.DrawAabb)) == 0)
            {
                return;
            }

            foreach (var obj in this.objects)
            {
                if (obj.CollisionShape == null || (obj.CollisionFlags & CollisionFlags.DisableVisualizeObject) != 0)
                {
                    continue;
                }

                obj.CollisionShape.GetAabb(obj.WorldTransform, out var min, out var max);
                var color = drawer.DefaultColors.Aabb;
                drawer.DrawAabb(ref min, ref max, ref color);
            }
        }

        internal static bool SegmentHitsBox(V3d from, V3d to, V3d min, V3d max)
        {
            double t0 = 0, t1 = 1;
            var d = to - from;
            for (int i = 0; i < 3; i++)
            {
                double pad = 1e-6 * (1 + Math.Abs(max[i]) + Math.Abs(min[i]));
                if (Math.Abs(d[i]) < 1e-300)
                {
                    if (from[i] < min[i] - pad || from[i] > max[i] + pad)
                    {
                        return false;
                    }

                    continue;
                }

                double a = (min[i] - pad - from[i]) / d[i];
                double b = (max[i] + pad - from[i]) / d[i];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
                if (t0 > t1)
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void Dispose()
        {
            this.objects.Clear();
        }
    }

    public class DynamicsWorld : CollisionWorld
    {
        private readonly List<IAction> actions = new List<IAction>();
        private readonly List<TypedConstraint> constraints = new List<TypedConstraint>();
        private float localTime;

        public Vector3 Gravity { get; set; } = new Vector3(0, -10, 0);

        public int NumConstraints => this.constraints.Count;

        public TypedConstraint GetConstraint(int index) => this.constraints[index];

        /// <summary>
        /// Without explicit filters, every body gets DefaultFilter and AllFilter here. Bullet's
        /// overload without filters instead puts static and kinematic bodies in StaticFilter, with
        /// a mask that leaves out StaticFilter.
        /// </summary>
        public void AddRigidBody(RigidBody body, int collisionFilterGroup = (int)CollisionFilterGroups.DefaultFilter, int collisionFilterMask = (int)CollisionFilterGroups.AllFilter)
        {
            if ((body.Flags & RigidBodyFlags.DisableWorldGravity) == 0)
            {
                body.Gravity = this.Gravity;
            }

            this.AddCollisionObject(body, collisionFilterGroup, collisionFilterMask);
            body.IsInWorld = true;
        }

        public void RemoveRigidBody(RigidBody body)
        {
            this.RemoveCollisionObject(body);
            body.IsInWorld = false;
        }

        public void AddAction(IAction action) => this.actions.Add(action);

        public void RemoveAction(IAction action) => this.actions.Remove(action);

        /// <summary>
        /// The flag is ignored here. In Bullet, true makes the two linked bodies skip collisions
        /// with each other.
        /// </summary>
        public void AddConstraint(TypedConstraint constraint, bool disableCollisionsBetweenLinkedBodies = false) => this.constraints.Add(constraint);

        public void RemoveConstraint(TypedConstraint constraint) => this.constraints.Remove(constraint);

        /// <summary>
        /// Runs the fixed sub-steps that fit in the elapsed time: kinematic bodies take their pose
        /// from their motion state and every action is updated. Bodies are not integrated.
        /// </summary>
        public int StepSimulation(float timeStep, int maxSubSteps = 1, float fixedTimeStep = 1f / 60f)
        {
            int steps;
            if (maxSubSteps > 0)
            {
                this.localTime += timeStep;
                steps = (int)(this.localTime / fixedTimeStep);
                this.localTime -= steps * fixedTimeStep;
                steps = Math.Min(steps, maxSubSteps);
            }
            else
            {
                fixedTimeStep = timeStep;
                steps = timeStep > 0 ? 1 : 0;
            }

            for (int i = 0; i < steps; i++)
            {
                foreach (var obj in this.CollisionObjectArray)
                {
                    if (obj is RigidBody body && body.IsKinematicObject && body.MotionState != null && body.ActivationState != ActivationState.IslandSleeping)
                    {
                        body.MotionState.GetWorldTransform(out var pose);
                        body.WorldTransform = pose;
                    }
                }

                foreach (var action in this.actions.ToArray())
                {
                    action.UpdateAction(this, fixedTimeStep);
                }
            }

            return steps;
        }

        /// <summary>
        /// No contact manifolds exist, since no contacts are generated.
        /// </summary>
        public void GetManifolds(out IntPtr manifolds, out int numManifolds)
        {
            manifolds = IntPtr.Zero;
            numManifolds = 0;
        }

        public void GetManifoldContact(int manifoldId, int index, IntPtr contactPoint)
        {
        }
    }

    public class DiscreteDynamicsWorld : DynamicsWorld
    {
        /// <summary>
        /// All four arguments are ignored here, whereas Bullet builds its collision and solver
        /// pipeline from them.
        /// </summary>
        public DiscreteDynamicsWorld(Dispatcher dispatcher, BroadphaseInterface pairCache, ConstraintSolver constraintSolver, CollisionConfiguration collisionConfiguration)
        {
        }
    }
}
