/*
 * One tracked hand joint sample, holding a pose, a radius and an accuracy value.
 */
using Evergine.Framework.Graphics;

namespace Evergine.Framework.XR
{
    public struct XRHandJoint
    {
        public ViewPose Pose;
        public float Radius;
        public float Accuracy;
    }
}
