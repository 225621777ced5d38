using System;
using System.Collections.Generic;
using Evergine.Common.Attributes;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// Bind Object Attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public abstract class BindObject : IgnoreEvergineAttribute
    {
        /// <summary>
        /// Is Required
        /// </summary>
        protected internal bool IsRequired;

        /// <summary>
        /// Initializes a new instance of the <see cref="BindObject"/> class.
        /// </summary>
        public BindObject()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BindObject"/> class.
        /// </summary>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        public BindObject(bool isRequired)
        {
            // The parameterless constructor passes true, so a bind is required unless stated
            // otherwise. A required bind that resolves to null makes Resolver.Resolve report
            // failure. Losing its target through the target's own unregister calls
            // DependencyBroken on the source.
            this.IsRequired = isRequired;
        }

        /// <summary>
        /// Resolves the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyType">The type of the object.</param>
        /// <returns></returns>
        public abstract object Resolve(DependencyObject instance, Type propertyType);

        /// <summary>
        /// Resolves the collection.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="propertyType">The type of the object.</param>
        /// <returns>
        /// The collection resolved
        /// </returns>
        public abstract IEnumerable<object> ResolveCollection(DependencyObject instance, Type propertyType);
    }
}
