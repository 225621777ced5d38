using System;
using Evergine.Common.Attributes;
using Evergine.Framework.Prefabs;

namespace Evergine.Framework
{
    /// <summary>
    /// An attachable object (entity or component) that can be instantiated from a prefab.
    /// </summary>
    public abstract class PrefabInstanceObject : AttachableObject
    {
        /// <summary>
        /// Gets or sets the prefab this object was instantiated from.
        /// </summary>
        [IgnoreEvergine]
        public Prefab PrefabSource { get; set; }

        /// <summary>
        /// Gets or sets the id of the prefab element this object was instantiated from.
        /// </summary>
        [IgnoreEvergine]
        public Guid PrefabElementId { get; set; }

        /// <summary>
        /// Gets a value indicating whether this object was instantiated from a prefab.
        /// </summary>
        [IgnoreEvergine]
        public bool IsPrefabInstance => this.PrefabSource != null;
    }
}
