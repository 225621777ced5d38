using System;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// Resolver
    /// </summary>
    public abstract class Resolver
    {
        internal readonly BindObject BindAttribute;
        internal ValueAccessor ValueAccessor;

        /// <summary>
        /// Gets the type of the bind.
        /// </summary>
        /// <value>
        /// The type of the bind.
        /// </value>
        public abstract Type BindType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Resolver" /> class.
        /// </summary>
        /// <param name="bindAttribute">The bind attribute.</param>
        /// <param name="valueAccessor">The value accessor.</param>
        public Resolver(BindObject bindAttribute, ValueAccessor valueAccessor)
        {
            this.ValueAccessor = valueAccessor;
            this.BindAttribute = bindAttribute;
        }

        /// <summary>
        /// Resolves the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>True if the dependency is resolved</returns>
        public bool Resolve(DependencyObject instance)
        {
            // In ValueResolver, ResolveObject registers the DependencyLink before the value is
            // written here.
            object resultValue = this.ResolveObject(instance);

            // A null result leaves the member untouched rather than writing null over it.
            if (resultValue != null)
            {
                this.ValueAccessor.SetValue(instance, resultValue);
                return true;
            }

            // With nothing resolved, the outcome depends only on the attribute: an optional bind
            // counts as success and a required one as failure.
            return !this.BindAttribute.IsRequired;
        }

        /// <summary>
        /// Resolves the object.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>The object resolved</returns>
        public abstract object ResolveObject(DependencyObject instance);

        /// <summary>
        /// Deletes the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="instanceToDelete">The instance to delete.</param>
        /// <param name="checkRequired">if set to <c>true</c> [check required].</param>
        public abstract void Delete(DependencyObject instance, DependencyObject instanceToDelete, bool checkRequired);
    }
}
