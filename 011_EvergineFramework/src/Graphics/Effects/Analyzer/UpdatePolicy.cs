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

        // The names some callers use for the same policies: buffers without engine semantics are
        // owned and filled by their material (None); per-model buffers are updated per draw call.
        PerMaterial = None,
        Default = None,
        Static = None,
        Custom = None,
        Constant = None,
        PerModel = PerDrawCall,
    }
}
