using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A node of a model hierarchy that meshes are attached to.
    /// </summary>
    public class Bone
    {
        /// <summary>
        /// The transform of the bone relative to the model root.
        /// </summary>
        public Matrix4x4 AbsoluteTransform;
    }
}
