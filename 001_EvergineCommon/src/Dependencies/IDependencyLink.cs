namespace Evergine.Common.Dependencies
{
    using System;

    /// <summary>
    /// Types of dependency link.
    /// </summary>
    [Flags]
    public enum DependencyLinkTypes
    {
        /// <summary>
        /// A dependency link between two attachable objects.
        /// </summary>
        AttachableObject = 0x01,

        /// <summary>
        /// A dependency link of some loadable resource.
        /// </summary>
        Loadable = 0x02,

        /// <summary>
        /// All dependency link types
        /// </summary>
        All = ~0,
    }
}

namespace Evergine.Common
{
    using System;
    using System.Collections.Generic;
    using Evergine.Common.Dependencies;

    /// <summary>
    /// Dependency link.
    /// </summary>
    public interface IDependencyLink
    {
        /// <summary>
        /// Gets the link type.
        /// </summary>
        DependencyLinkTypes Type { get; }

        /// <summary>
        /// Register this link on the dependant resource.
        /// </summary>
        void Register();

        /// <summary>
        /// Unregister this link from the dependant resource.
        /// </summary>
        /// <param name="caller">The dependency object.</param>
        void Unregister(IDependencyObject caller);
    }

    /// <summary>
    /// Represents an object who has dependency links.
    /// </summary>
    public interface IDependencyObject
    {
        /// <summary>
        /// Gets a list of all dependency links.
        /// </summary>
        Lazy<List<IDependencyLink>> Dependencies { get; }
    }
}
