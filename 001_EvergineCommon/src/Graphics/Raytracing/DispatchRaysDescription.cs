namespace Evergine.Common.Graphics.Raytracing
{
    /// <summary>
    /// Width, Height and Depth give the ray grid size. The total rays dispatched is their product,
    /// for example 1920 * 1080 * 1 = 2,073,600.
    /// </summary>
    public struct DispatchRaysDescription
    {
        /// <summary>
        /// Width of the grid.
        /// </summary>
        public uint Width;

        /// <summary>
        /// Height of the grid.
        /// </summary>
        public uint Height;

        /// <summary>
        /// Depth of the grid.
        /// </summary>
        public uint Depth;
    }
}
