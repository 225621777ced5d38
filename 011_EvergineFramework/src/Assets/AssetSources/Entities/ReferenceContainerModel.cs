namespace Evergine.Framework.Assets.AssetSources.Entities
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Model with internal references to other resources.
    /// </summary>
    public abstract class ReferenceContainerModel
    {
        /// <summary>
        /// Gets the counter for each resource.
        /// </summary>
        public Dictionary<Guid, int> ReferenceCounter { get; } = new Dictionary<Guid, int>();

        /// <summary>
        /// Add the reference to list.
        /// </summary>
        /// <param name="id">New reference Id.</param>
        public void AddReference(Guid id)
        {
            // Counts how many times each resource id is referenced. The first call stores 1, and
            // each later call adds one.
            if (this.ReferenceCounter.TryGetValue(id, out int count))
            {
                this.ReferenceCounter[id] = count + 1;
            }
            else
            {
                this.ReferenceCounter.Add(id, 1);
            }
        }
    }
}
