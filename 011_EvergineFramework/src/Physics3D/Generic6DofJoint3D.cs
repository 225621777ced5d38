/*
 * Concrete six-degree-of-freedom joint. All frame, axis and limit handling comes from
 * GenericAbstract6DofJoint3D.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class Generic6DofJoint3D : GenericAbstract6DofJoint3D<IGeneric6DofJoint3D, Generic6DofJointDef3D>
{
}
