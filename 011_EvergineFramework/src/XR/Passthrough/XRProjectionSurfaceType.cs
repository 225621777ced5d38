namespace Evergine.Framework.XR.Passthrough
{
    /// <summary>
    /// The projection surface type
    /// </summary>
    public enum XRProjectionSurfaceType
    {
        /// <summary>
        /// Scene understanding is used to determine the surface.
        /// </summary>
        Reconstructed = 0,

        /// <summary>
        /// Tracked programmatically by the user.
        /// </summary>
        UserDefined,
    }
}
