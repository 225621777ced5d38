/*
 * Non-generic base carrying the settings every joint definition shares, such as both bodies and
 * their collision flag.
 */
namespace Evergine.Framework.Physics3D;

public class JointDef3D
{
    public IRigidBody3D BodyA;
    public IRigidBody3D BodyB;
    public bool CollideConnected;
    public object UserData;
    public bool IsActive;
    public float BreakPoint;
    public bool NeedsJointFeedback;
}
