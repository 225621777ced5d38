using Evergine.Mathematics;

namespace Evergine.Common.Input
{
    /// <summary>
    /// Gamepad thumbstick state
    /// </summary>
    /// <remarks>
    /// X and Y values range from -1.0f to 1.0f.
    /// </remarks>
    public struct GamePadThumbSticks
    {
        /// <summary>
        /// Left controller stick
        /// </summary>
        public Vector2 Left;

        /// <summary>
        /// Right controller stick
        /// </summary>
        public Vector2 Right;
    }
}
