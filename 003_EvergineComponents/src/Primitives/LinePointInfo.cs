using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// One point of a line mesh. It is a class, so a point taken from the list can be changed in
    /// place and the mesh rebuilt with Refresh.
    /// </summary>
    public class LinePointInfo
    {
        /// <summary>
        /// Gets or sets the position (entity space, or world space when the mesh uses it).
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// Gets or sets the line width at this point.
        /// </summary>
        public float Thickness { get; set; }

        /// <summary>
        /// Gets or sets the color at this point.
        /// </summary>
        public Color Color { get; set; }
    }
}
