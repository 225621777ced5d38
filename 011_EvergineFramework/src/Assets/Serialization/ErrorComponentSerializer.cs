/*
 * Tries to turn an ErrorComponent produced by the base reader back into a real component. OldType,
 * with "!" removed, is resolved with Type.GetType. When a type is found, a new instance is
 * created, and its writable public properties and public fields are filled from the stored
 * Properties dictionary. Values are converted recursively: strings pass through, enums are parsed
 * by name, nested dictionaries fill the fields of a new instance, and anything else goes through
 * Convert.ChangeType. When the type cannot be resolved, the ErrorComponent itself is returned.
 */
using Evergine.Common.Serialization.YAML;
using SharpYaml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Defines the methods used for convert exceptions, related to the deserialization, in user-friendly messages.
    /// </summary>
    public class ErrorComponentSerializer : CustomYamlObjectSerializer
    {
        /// <inheritdoc />
        public override Type Type => typeof(ErrorComponent);

        /// <inheritdoc />
        public override bool IsFactory => true;

        /// <inheritdoc />
        public override object ReadYaml(ref ObjectContext objectContext)
        {
            var result = base.ReadYaml(ref objectContext);
            // Any result that is not an ErrorComponent is returned unchanged.
            if (result is not ErrorComponent errorComponent)
            {
                return result;
            }

            return this.TryToConvert(errorComponent);
        }

        private object TryToConvert(ErrorComponent errorComponent)
        {
            // For example, "!MyNs.MyComp" becomes "MyNs.MyComp". This overload of Type.GetType
            // returns null for an unknown name instead of throwing.
            string typeForName = errorComponent.OldType.Replace("!", string.Empty);
            object instance = null;

            var currentType = Type.GetType(typeForName);
            if (currentType == null)
            {
                instance = errorComponent;
            }
            else
            {
                instance = this.CreateAndLoadCorrectComponent(errorComponent, currentType);
            }

            return instance;
        }

        private object CreateAndLoadCorrectComponent(ErrorComponent errorComponent, Type currentType)
        {
            // Activator.CreateInstance needs a public parameterless constructor and throws without
            // one.
            var result = Activator.CreateInstance(currentType);
            var itemProperties = result.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach (var itemProperty in itemProperties)
            {
                // Only properties whose names match a key exactly are filled; read-only properties
                // are skipped, and a null converted value leaves the property at its default.
                if (itemProperty.CanWrite && errorComponent.Properties.ContainsKey(itemProperty.Name))
                {
                    var value = this.GetValuesForType(itemProperty.PropertyType, errorComponent.Properties[itemProperty.Name]);
                    if (value != null)
                    {
                        itemProperty.SetValue(result, value);
                    }
                }
            }

            this.SetFields(currentType, errorComponent.Properties, result);

            return result;
        }

        private object GetValuesForType(Type type, object propertyValues)
        {
            if (propertyValues == null)
            {
                return null;
            }

            if (type == typeof(string))
            {
                return propertyValues;
            }

            // The instance is created before the enum and Guid checks. A Guid target gets a
            // freshly generated value, not the stored one.
            var instance = Activator.CreateInstance(type);
            if (type.IsEnum)
            {
                // The stored value is treated as an enum member name; for example, "Linear" is
                // parsed into that member of the target enum.
                return Enum.Parse(type, propertyValues as string);
            }

            if (type == typeof(Guid))
            {
                return Guid.NewGuid();
            }

            var propertyType = propertyValues.GetType();

            // A nested dictionary fills the public fields of the new instance through SetFields,
            // recursing for deeper values.
            if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                this.SetFields(type, propertyValues as Dictionary<string, object>, instance);
                return instance;
            }

            // Other values are converted through Convert.ChangeType; for example, a stored "3"
            // with an int target becomes 3.
            return Convert.ChangeType(propertyValues, type);
        }

        private void SetFields(Type type, Dictionary<string, object> values, object obj)
        {
            // Only public instance and static fields are returned. Unlike properties, a null
            // converted value is still assigned.
            var fields = type.GetFields();
            foreach (var field in fields)
            {
                if (values.Keys.Contains(field.Name))
                {
                    var value = this.GetValuesForType(field.FieldType, values[field.Name]);
                    field.SetValue(obj, value);
                }
            }
        }
    }
}
