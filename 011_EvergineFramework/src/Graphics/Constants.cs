namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Sizes, in floats, of the skinned vertex streams and the joints per blend set.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Joints (and weights) in one blend set.
        /// </summary>
        public const int JointsPerVertex = 4;

        /// <summary>
        /// Floats of a position (float3).
        /// </summary>
        public const int PositionSize = 3;

        /// <summary>
        /// Floats of a normal (float3).
        /// </summary>
        public const int NormalSize = 3;

        /// <summary>
        /// Floats of a tangent (float4).
        /// </summary>
        public const int TangentSize = 4;
    }
}
