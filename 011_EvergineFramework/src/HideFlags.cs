using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Flags that hide an entity from some processes.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0,

        /// <summary>
        /// The entity is not saved with its scene or parent.
        /// </summary>
        DontSave = 1,
    }
}
