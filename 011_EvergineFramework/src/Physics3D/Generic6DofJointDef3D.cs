/*
 * Definition for the concrete six-degree-of-freedom joint, with frames inherited from its base.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class Generic6DofJointDef3D : GenericAbstract6DofJointDef3D<IGeneric6DofJoint3D>
{
}
