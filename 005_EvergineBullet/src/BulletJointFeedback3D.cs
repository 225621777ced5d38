/*
 * Exposes the forces and torques that the wrapped joint's Bullet constraint reports for each of
 * its two bodies. Each property reads through the joint on every access, so nothing is cached
 * here.
 */
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public class BulletJointFeedback3D : IJointFeedback3D
    {
        private BulletJoint3D joint;

        public Vector3 AppliedForceBodyA => this.joint.Joint.JointFeedback.AppliedForceBodyA;

        public Vector3 AppliedTorqueBodyA => this.joint.Joint.JointFeedback.AppliedTorqueBodyA;

        public Vector3 AppliedForceBodyB => this.joint.Joint.JointFeedback.AppliedForceBodyB;

        public Vector3 AppliedTorqueBodyB => this.joint.Joint.JointFeedback.AppliedTorqueBodyB;

        public BulletJointFeedback3D(BulletJoint3D joint)
        {
            this.joint = joint;
        }
    }
}
