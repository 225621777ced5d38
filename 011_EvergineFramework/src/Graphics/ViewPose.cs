using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Position and orientation of a view or tracked element.
    /// </summary>
    public struct ViewPose
    {
        public Vector3 Position;

        public Quaternion Orientation;
    }
}
