namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// Update policy enumeration used to update rendering assets.
    /// </summary>
    public enum UpdatePolicy
    {
        /// <summary>
        /// No policy.
        /// </summary>
        None,

        /// <summary>
        /// Update per Frame.
        /// </summary>
        PerFrame,

        /// <summary>
        /// Update per view.
        /// </summary>
        PerView,

        /// <summary>
        /// Update per draw.
        /// </summary>
        PerDrawCall,
    }
}
