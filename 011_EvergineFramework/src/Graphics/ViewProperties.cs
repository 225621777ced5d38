namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Shortcut struct to store simple properties related to a single view.
    /// </summary>
    public struct ViewProperties
    {
        /// <summary>
        /// View position.
        /// </summary>
        public ViewPose Pose;

        /// <summary>
        /// View projection.
        /// </summary>
        public Mathematics.Matrix4x4 Projection;
    }
}
