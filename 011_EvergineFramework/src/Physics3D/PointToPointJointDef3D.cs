/*
 * Pivot points for each body used to build a point-to-point joint. Both default to zero.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class PointToPointJointDef3D : JointDef3D<IPointToPointJoint3D>
{
    public Vector3 PivotInA;
    public Vector3 PivotInB;
}
