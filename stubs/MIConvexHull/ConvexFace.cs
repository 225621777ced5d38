// Working replacement: a triangular face of a 3D convex hull.
namespace MIConvexHull
{
    /// <summary>
    /// A hull face. Its three <see cref="Vertices"/> run counter-clockwise seen from outside the
    /// hull.
    /// </summary>
    public abstract class ConvexFace<TVertex, TFace>
        where TVertex : IVertex
        where TFace : ConvexFace<TVertex, TFace>
    {
        public TVertex[] Vertices { get; set; }
    }
}
