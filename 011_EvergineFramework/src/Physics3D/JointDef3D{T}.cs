/*
 * Ties a joint definition to the joint interface type T, adding no fields.
 */
namespace Evergine.Framework.Physics3D;

public class JointDef3D<T> : JointDef3D
    where T : IJoint3D
{
}
