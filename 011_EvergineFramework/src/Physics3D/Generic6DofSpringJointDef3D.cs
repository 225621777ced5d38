/*
 * Definition bound to IGeneric6DofSpringJoint3D, with frames inherited from the shared base.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class Generic6DofSpringJointDef3D : GenericAbstract6DofJointDef3D<IGeneric6DofSpringJoint3D>
{
}
