namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Field of View axis.
    /// </summary>
    public enum FieldOfViewAxis
    {
        /// <summary>
        /// Vertical axis.
        /// </summary>
        Vertical,

        /// <summary>
        /// Horizontal axis.
        /// </summary>
        Horizontal,
    }
}
