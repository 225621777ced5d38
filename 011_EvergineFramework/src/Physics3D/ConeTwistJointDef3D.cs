/*
 * Values used to build a cone-twist joint. ConeTwistJoint3D.FillJointDef sets only AFrame and
 * BFrame, which both start as identity.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class ConeTwistJointDef3D : JointDef3D<IConeTwistJoint3D>
{
    public Matrix4x4 AFrame = Matrix4x4.Identity;
    public Matrix4x4 BFrame = Matrix4x4.Identity;
    public bool UseLimits;
    public float LowLimit;
    public float HighLimit;
    public bool UseMotor;
    public float MotorTargetVelocity;
    public float MaxMotorImpulse;
}
