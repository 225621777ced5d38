namespace Evergine.Framework.XR.SpatialMapping
{
    /// <summary>
    /// The surface changement
    /// </summary>
    public enum SurfaceChange
    {
        /// <summary>
        /// New surface
        /// </summary>
        Added = 0,

        /// <summary>
        /// Updated surface
        /// </summary>
        Updated,

        /// <summary>
        /// Surface not present
        /// </summary>
        Inactive
    }
}
