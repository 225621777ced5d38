using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Skin of a model: the joint nodes, the root joint and their inverse bind poses.
    /// </summary>
    public class SkinContent
    {
        public string Name;

        /// <summary>
        /// Node indices of the joints.
        /// </summary>
        public int[] Nodes;

        /// <summary>
        /// Node index of the root joint.
        /// </summary>
        public int RootJoint;

        /// <summary>
        /// One inverse bind pose per joint, or null.
        /// </summary>
        public Matrix4x4[] InverseBindPoses;
    }
}
