/*
 * Per-body axes and ratio used to build a gear joint. Defaults are the Y unit vector and 1.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class GearJointDef3D : JointDef3D<IGearJoint3D>
{
    public Vector3 AxisInA = Vector3.UnitY;
    public Vector3 AxisInB = Vector3.UnitY;
    public float Ratio = 1f;
}
