namespace Evergine.Common.Input
{
    /// <summary>
    /// PlayerIndex identifies a player.
    /// </summary>
    public enum PlayerIndex
    {
        /// <summary>
        /// Player one.
        /// </summary>
        One,

        /// <summary>
        /// Player two.
        /// </summary>
        Two,

        /// <summary>
        /// Player three.
        /// </summary>
        Three,

        /// <summary>
        /// Player four.
        /// </summary>
        Four,
    }
}
