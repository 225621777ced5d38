namespace Evergine.Framework
{
    /// <summary>
    /// The life cycle states of an <see cref="AttachableObject"/>.
    /// </summary>
    public enum AttachableObjectState
    {
        /// <summary>
        /// Not attached (new, or detached again).
        /// </summary>
        Detached,

        /// <summary>
        /// Attached but not active.
        /// </summary>
        Deactivated,

        /// <summary>
        /// Attached and active.
        /// </summary>
        Activated,

        /// <summary>
        /// Destroyed; it can not be attached again.
        /// </summary>
        Destroyed,
    }
}
