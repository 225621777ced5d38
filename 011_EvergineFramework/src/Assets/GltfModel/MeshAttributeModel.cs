/*
 * Wraps one AccessorModel, through which a mesh attribute's values are located and read.
 */
using TKVector2 = Evergine.Mathematics.Vector2;
using TKVector3 = Evergine.Mathematics.Vector3;
using TKVector4 = Evergine.Mathematics.Vector4;
using TKQuaternion = Evergine.Mathematics.Quaternion;

namespace Evergine.Framework.Assets.GltfModel
{
    public class MeshAttributeModel
    {
        public AccessorModel Accessor;
    }
}
