namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Comparison function flags used for DepthStencilBuffer.
    /// </summary>
    public enum ComparisonFunction : byte
    {
        /// <summary>
        /// Never pass.
        /// </summary>
        Never = 0,

        /// <summary>
        /// Pass X less than Y
        /// </summary>
        Less = 1,

        /// <summary>
        ///  Pass X equal Y
        /// </summary>
        Equal = 2,

        /// <summary>
        ///  Pass X less than or equal to Y
        /// </summary>
        LessEqual = 3,

        /// <summary>
        ///  Pass X greater than Y
        /// </summary>
        Greater = 4,

        /// <summary>
        ///  Pass X not equal to Y
        /// </summary>
        NotEqual = 5,

        /// <summary>
        ///  Pass X greater than or equal to Y
        /// </summary>
        GreaterEqual = 6,

        /// <summary>
        /// Always pass.
        /// </summary>
        Always = 7,
    }
}
