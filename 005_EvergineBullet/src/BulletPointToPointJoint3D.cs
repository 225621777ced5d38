/*
 * Wraps a Bullet point-to-point constraint, which pins an anchor on one body to an anchor on a
 * second body, or to a fixed world point when there is no second body. Anchors are multiplied by
 * the simulation's world resolution on the way into Bullet and divided by it on the way out, so
 * callers work in unscaled units.
 */
using BulletSharp;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public class BulletPointToPointJoint3D : BulletJoint3D<Point2PointConstraint, PointToPointJointDef3D>, IPointToPointJoint3D
    {
        /// <summary>
        /// The getter divides by the same resolution the setter multiplies by. With a resolution of
        /// 2, setting (1,0,0) stores (2,0,0) in Bullet and reads back as (1,0,0).
        /// </summary>
        public Vector3 LocalAnchorA
        {
            get => joint.PivotInA / this.simulation.PhysicWorldResolution;
            set => this.joint.PivotInA = value * this.simulation.PhysicWorldResolution;
        }

        public Vector3 LocalAnchorB
        {
            get => joint.PivotInB / this.simulation.PhysicWorldResolution;
            set => this.joint.PivotInB = value * this.simulation.PhysicWorldResolution;
        }

        public BulletPointToPointJoint3D(BulletPhysicManager3D simulation, PointToPointJointDef3D def)
            : base(simulation, def)
        {
        }

        protected override Point2PointConstraint CreateJoint()
        {
            Point2PointConstraint joint;

            // Any body that is not a BulletRigidBody3D becomes null here. A null bodyB picks the
            // world-anchored constructor below, and bodyA is expected to be non-null.
            var bodyA = def.BodyA as BulletRigidBody3D;
            var bodyB = def.BodyB as BulletRigidBody3D;

            Vector3 pivotInA = def.PivotInA * this.simulation.PhysicWorldResolution;

            // If bodyB not exists, bind in fixed to world
            if (bodyB == null)
            {
                // Only pivot A is passed in this branch, so the definition's PivotInB is ignored.
                joint = new Point2PointConstraint(bodyA.Body, pivotInA);
            }
            else
            {
                Vector3 pivotInB = def.PivotInB * this.simulation.PhysicWorldResolution;
                joint = new Point2PointConstraint(bodyA.Body, bodyB.Body, pivotInA, pivotInB);
            }

            return joint;
        }
    }
}
