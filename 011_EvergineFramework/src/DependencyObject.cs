using System;
using System.Collections.Generic;
using Evergine.Common;
using Evergine.Common.Dependencies;
using System.Linq;
using Evergine.Framework.Dependencies;

namespace Evergine.Framework
{
    /// <summary>
    /// An object whose members marked with a bind attribute are resolved and linked to their
    /// targets.
    /// </summary>
    public abstract class DependencyObject : IdentifiableObject, IDependencyObject
    {
        private readonly Lazy<List<IDependencyLink>> dependencies = new Lazy<List<IDependencyLink>>();

        /// <summary>
        /// Occurs when a bound dependency has been removed.
        /// </summary>
        public event EventHandler<DependencyObject> OnDependencyRemoved;

        /// <summary>
        /// Gets the dependency links of this object (as source and as target).
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies => this.dependencies;

        /// <summary>
        /// Resolves the bound members of this object.
        /// </summary>
        /// <returns>False when a required dependency is missing.</returns>
        protected bool ResolveDependencies()
        {
            return DependencyResolver.ResolveDependencies(this);
        }

        /// <summary>
        /// Unregisters every link of this object, clearing the members bound to it.
        /// </summary>
        protected void UnregisterDependencies()
        {
            // Only the links between attachable objects are dropped; loadable (asset) links stay
            // for the next attach.
            if (this.dependencies.IsValueCreated)
            {
                foreach (var link in this.dependencies.Value.ToArray())
                {
                    if (link.Type == DependencyLinkTypes.AttachableObject)
                    {
                        link.Unregister(this);
                        this.dependencies.Value.Remove(link);
                    }
                }
            }
        }

        /// <summary>
        /// Called when a required dependency has been removed.
        /// </summary>
        internal virtual void DependencyBroken()
        {
        }

        /// <summary>
        /// Fires the dependency removed event.
        /// </summary>
        /// <param name="memberName">The bound member.</param>
        /// <param name="target">The removed target.</param>
        internal void FireOnDependencyRemoved(string memberName, DependencyObject target)
        {
            this.OnDependencyRemoved?.Invoke(this, target);
        }
    }
}
