namespace Evergine.Common.Input
{
    /// <summary>
    /// Gamepad trigger state.
    /// </summary>
    /// <remarks>
    /// Values range from 0.0f when up to 1.0f when fully pressed.
    /// </remarks>
    public struct GamePadTriggers
    {
        /// <summary>
        /// Left controller trigger.
        /// </summary>
        public float Left;

        /// <summary>
        /// Right controller trigger.
        /// </summary>
        public float Right;
    }
}
