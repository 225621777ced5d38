using System.Reflection;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// Reads and writes a bound field through reflection on the instance passed to each call. It
    /// holds no instance, so one accessor can serve any object of the declaring type.
    /// </summary>
    internal class FieldAccessor : ValueAccessor
    {
        private FieldInfo fieldInfo;

        /// <summary>
        /// Gets the name of the member.
        /// </summary>
        /// <value>
        /// The name of the member.
        /// </value>
        public override string MemberName => this.fieldInfo.Name;

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override System.Type Type => this.fieldInfo.FieldType;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldAccessor"/> class.
        /// </summary>
        /// <param name="fieldInfo">The field information.</param>
        public FieldAccessor(FieldInfo fieldInfo)
        {
            this.fieldInfo = fieldInfo;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns></returns>
        public override object GetValue(DependencyObject instance)
        {
            return this.fieldInfo.GetValue(instance);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <param name="newValue">The new value.</param>
        public override void SetValue(DependencyObject instance, object newValue)
        {
            // A value not assignable to FieldType makes the reflection call throw
            // ArgumentException.
            this.fieldInfo.SetValue(instance, newValue);
        }
    }
}
