namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Collision info 3D state.
    /// </summary>
    public enum CollisionInfo3DState
    {
        /// <summary>
        /// The unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The new.
        /// </summary>
        New,

        /// <summary>
        /// The updated.
        /// </summary>
        Updated,

        /// <summary>
        /// The deleted.
        /// </summary>
        Deleted,
    }
}
