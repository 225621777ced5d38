/*
 * Frame matrices for both bodies used to build a fixed joint, identity by default.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class FixedJointDef3D : JointDef3D<IFixedJoint3D>
{
    public Matrix4x4 AFrame = Matrix4x4.Identity;
    public Matrix4x4 BFrame = Matrix4x4.Identity;
}
