using System;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Which root motion a clip takes out of its root node.
    /// </summary>
    [Flags]
    public enum AnimationInPlaceMode
    {
        /// <summary>
        /// The clip keeps its motion.
        /// </summary>
        None = 0,

        /// <summary>
        /// The horizontal position goes to root motion.
        /// </summary>
        CenterOnlyPosition = 1,

        /// <summary>
        /// The yaw goes to root motion.
        /// </summary>
        CenterOnlyRotation = 2,
    }
}
