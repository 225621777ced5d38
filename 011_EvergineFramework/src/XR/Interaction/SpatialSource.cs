namespace Evergine.Framework.XR.Interaction
{
    /// <summary>
    /// The spatial source
    /// </summary>
    public enum SpatialSource
    {
        /// <summary>
        /// The source type is undefined
        /// </summary>
        Other = 0,

        /// <summary>
        /// The gesture is performed by hands
        /// </summary>
        Hand,

        /// <summary>
        /// The gesture is performed by voice
        /// </summary>
        Voice,

        /// <summary>
        /// The gesture is performed by controllers
        /// </summary>
        Controller,
    }
}
