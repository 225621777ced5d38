using System.Reflection;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// Same contract as FieldAccessor but through a property, so the property's getter and setter
    /// code run on each access.
    /// </summary>
    internal class PropertyAccessor : ValueAccessor
    {
        private PropertyInfo propertyInfo;

        /// <summary>
        /// Gets the name of the member.
        /// </summary>
        /// <value>
        /// The name of the member.
        /// </value>
        public override string MemberName => this.propertyInfo.Name;

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override System.Type Type => this.propertyInfo.PropertyType;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyAccessor"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public PropertyAccessor(PropertyInfo propertyInfo)
        {
            this.propertyInfo = propertyInfo;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public override object GetValue(DependencyObject instance)
        {
            // An exception thrown by the getter surfaces wrapped in TargetInvocationException.
            return this.propertyInfo.GetValue(instance);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="newValue">The new value.</param>
        public override void SetValue(DependencyObject instance, object newValue)
        {
            // Throws ArgumentException if the property has no setter or the value does not match
            // PropertyType.
            this.propertyInfo.SetValue(instance, newValue);
        }
    }
}
