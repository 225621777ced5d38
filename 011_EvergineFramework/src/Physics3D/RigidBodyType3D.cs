/*
 * Two rigid body kinds; Kinematic is 0, so an unset field reads as Kinematic.
 */
namespace Evergine.Framework.Physics3D
{
    public enum RigidBodyType3D
    {
        Kinematic,
        Dynamic
    }
}
