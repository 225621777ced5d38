using System;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// Value resolver
    /// </summary>
    internal class ValueResolver : Resolver
    {
        /// <summary>
        /// The type
        /// </summary>
        protected readonly Type Type;

        /// <summary>
        /// Gets the type of the bind.
        /// </summary>
        /// <value>
        /// The type of the bind.
        /// </value>
        public override Type BindType => this.Type;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueResolver" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="bindAttribute">The bind attribute.</param>
        /// <param name="valueAccessor">The value accessor.</param>
        public ValueResolver(Type type, BindObject bindAttribute, ValueAccessor valueAccessor)
            : base(bindAttribute, valueAccessor)
        {
            this.Type = type;
        }

        /// <summary>
        /// Resolves the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>
        /// The object resolved
        /// </returns>
        public override object ResolveObject(DependencyObject instance)
        {
            object result = null;
            object resolution = this.BindAttribute.Resolve(instance, this.Type);
            if (resolution != null)
            {
                // Only DependencyObject results get a link. Other values are assigned without one,
                // so DependencyLink never clears them.
                if (resolution is DependencyObject target)
                {
                    var link = new DependencyLink(instance, target, this);
                    link.Register();
                }

                result = resolution;
            }

            return result;
        }

        /// <summary>
        /// Deletes the specified instance.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="instanceToDelete">The instance to delete.</param>
        /// <param name="checkRequired">if set to <c>true</c> [check required].</param>
        public override void Delete(DependencyObject instance, DependencyObject instanceToDelete, bool checkRequired)
        {
            // checkRequired is true only when the target itself is unregistering. An optional
            // bind, or a removal started by the source, just clears the member.
            if (checkRequired && this.BindAttribute.IsRequired)
            {
                instance.DependencyBroken();
            }

            // The member is cleared in every case, including after DependencyBroken.
            this.ValueAccessor.SetValue(instance, null);
        }
    }
}
