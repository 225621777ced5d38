namespace Evergine.Components.Primitives
{
    /// <summary>
    /// How the points of a line mesh are joined.
    /// </summary>
    public enum LineType
    {
        /// <summary>
        /// Every point joins the next one.
        /// </summary>
        LineStrip,

        /// <summary>
        /// The points are taken in separate pairs, each pair one segment.
        /// </summary>
        LineList,

        /// <summary>
        /// Joined like a strip, each segment drawn as a round tube.
        /// </summary>
        Cylinder,
    }
}
