using System;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// Value Accessor
    /// </summary>
    public abstract class ValueAccessor
    {
        /// <summary>
        /// Gets the name of the member.
        /// </summary>
        /// <value>
        /// The name of the member.
        /// </value>
        public abstract string MemberName { get; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public abstract Type Type { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public abstract object GetValue(DependencyObject instance);

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="newValue">The new value.</param>
        public abstract void SetValue(DependencyObject instance, object newValue);
    }
}
