namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Small arithmetic helpers of the asset loaders.
    /// </summary>
    internal static class Helpers
    {
        /// <summary>
        /// Rounds a value up to the next multiple, e.g. (4, 30) gives 32.
        /// </summary>
        /// <param name="multiple">The multiple.</param>
        /// <param name="value">The value.</param>
        /// <returns>The smallest multiple of <paramref name="multiple"/> not below <paramref name="value"/>.</returns>
        public static uint NextMult(uint multiple, uint value)
        {
            return (value + multiple - 1) / multiple * multiple;
        }
    }
}
