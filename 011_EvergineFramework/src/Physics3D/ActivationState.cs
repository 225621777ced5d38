namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Activation States.
    /// </summary>
    public enum ActivationState
    {
        /// <summary>
        /// Default for all objects.
        /// </summary>
        Undefined,

        /// <summary>
        /// Object is active.
        /// </summary>
        ActiveTag,

        /// <summary>
        /// Object island is sleeping.
        /// </summary>
        IslandSleeping,

        /// <summary>
        /// Object wants deactivation.
        /// </summary>
        WantsDeactivation,

        /// <summary>
        /// Object cannot deactivate.
        /// </summary>
        DisableDeactivation,

        /// <summary>
        /// Disable simulation.
        /// </summary>
        DisableSimulation,
    }
}
