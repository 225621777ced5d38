/*
 * Base definition for six-degree-of-freedom joints, carrying both bodies' frame matrices, identity
 * by default.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public abstract class GenericAbstract6DofJointDef3D<T> : JointDef3D<T>
    where T : IGeneric6DofJoint3D
{
    public Matrix4x4 AFrame = Matrix4x4.Identity;
    public Matrix4x4 BFrame = Matrix4x4.Identity;
}
