/*
 * Pairs a node index with an inverse bind-pose matrix for one skeleton joint.
 */
using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    public struct SkeletonJointContent
    {
        public int NodeId;

        public Matrix4x4 InverseBindPose;

        public SkeletonJointContent(int nodeId, Matrix4x4 invBindPose)
        {
            this.NodeId = nodeId;
            this.InverseBindPose = invBindPose;
        }
    }
}
