namespace Evergine.Framework.Threading
{
    /// <summary>
    /// The priority a scheduled work is queued with.
    /// </summary>
    public enum WorkPriority
    {
        /// <summary>
        /// Normal priority.
        /// </summary>
        Normal,
    }
}
