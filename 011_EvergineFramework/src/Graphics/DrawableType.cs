namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// The kinds of drawables.
    /// </summary>
    public enum DrawableType
    {
        /// <summary>
        /// Drawn by 3D cameras.
        /// </summary>
        Drawable3D,

        /// <summary>
        /// Drawn by 2D cameras.
        /// </summary>
        Drawable2D,
    }
}
