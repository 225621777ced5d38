using System;

namespace Evergine.Common
{
    /// <summary>
    /// An object with an identity that survives serialization.
    /// </summary>
    public abstract class IdentifiableObject
    {
        public Guid Id { get; set; } = Guid.NewGuid();
    }
}
