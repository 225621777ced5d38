// Working replacement: a point given to the convex hull builder.
namespace MIConvexHull
{
    public interface IVertex
    {
        /// <summary>
        /// The coordinates; the hull uses the first three.
        /// </summary>
        double[] Position { get; }
    }
}
