// Working replacement: the point, contour vertex and option types of the polygon tessellator.
namespace LibTessDotNet
{
    public struct Vec3
    {
        public float X;
        public float Y;
        public float Z;

        public Vec3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }

    /// <summary>
    /// One vertex of an input contour or of the tessellated output.
    /// </summary>
    public struct ContourVertex
    {
        public Vec3 Position;
    }

    public enum ContourOrientation
    {
        /// <summary>
        /// The contour is kept in the order it was given.
        /// </summary>
        Original,
    }

    public enum WindingRule
    {
        /// <summary>
        /// Inside is where the winding number is not zero.
        /// </summary>
        NonZero,
    }

    public enum ElementType
    {
        /// <summary>
        /// Elements hold polySize vertex indices per output polygon.
        /// </summary>
        Polygons,
    }
}
