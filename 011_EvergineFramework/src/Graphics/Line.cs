using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Segment with a colour; equality compares every field exactly.
    /// </summary>
    public struct Line
    {
        /// <summary>
        /// The first point.
        /// </summary>
        public Vector3 StartPoint;

        /// <summary>
        /// The second point.
        /// </summary>
        public Vector3 EndPoint;

        /// <summary>
        /// The color.
        /// </summary>
        public Color Color;

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> struct.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="color">The color.</param>
        /// <param name="depth">The depth value.</param>
        public Line(Vector2 startPoint, Vector2 endPoint, Color color, float depth = 0)
        {
            // Both 2D points share the same Z depth.
            this.StartPoint = new Vector3(startPoint.X, startPoint.Y, depth);
            this.EndPoint = new Vector3(endPoint.X, endPoint.Y, depth);
            this.Color = color;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line" /> struct.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="color">The color.</param>
        public Line(Vector3 startPoint, Vector3 endPoint, Color color)
        {
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
            this.Color = color;
        }

        public static bool operator ==(Line a, Line b)
        {
            return a.StartPoint == b.StartPoint && a.EndPoint == b.EndPoint && a.Color == b.Color;
        }

        public static bool operator !=(Line a, Line b)
        {
            return a.StartPoint != b.StartPoint || a.EndPoint != b.EndPoint || a.Color != b.Color;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // A boxed non-Line or null returns false.
            return (obj is Line other) && (other == this);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // A constant hash keeps equal lines hashing alike, but all lines fall into one bucket
            // in hashed collections.
            return 0;
        }
    }
}
