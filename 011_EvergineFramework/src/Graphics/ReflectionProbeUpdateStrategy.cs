namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Reflection probe render strategy.
    /// </summary>
    public enum ReflectionProbeUpdateStrategy
    {
        /// <summary>
        /// Indicates that you must request render to this reflection probe with the Render method to see the result in the current frame.
        /// </summary>
        OnDemand,

        /// <summary>
        /// Indicates that reflection probe will be updated in all frame.
        /// </summary>
        EveryFrame,
    }
}
