using System;
using System.Collections.Generic;
using System.Reflection;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Writes an animated value into a property or field of a component type. One updater exists
    /// per type and member, so updaters compare and hash by reference.
    /// </summary>
    public class PropertyUpdater
    {
        private static readonly Dictionary<(Type, string), PropertyUpdater> Updaters = new Dictionary<(Type, string), PropertyUpdater>();

        private readonly PropertyInfo property;
        private readonly FieldInfo field;

        /// <summary>
        /// Gets the component type.
        /// </summary>
        public Type Type { get; }

        private PropertyUpdater(Type type, PropertyInfo property, FieldInfo field)
        {
            this.Type = type;
            this.property = property;
            this.field = field;
        }

        /// <summary>
        /// Gets the updater of a member of a type, or null when the type has no such writable
        /// member.
        /// </summary>
        /// <param name="type">The component type.</param>
        /// <param name="propertyName">The property or field name.</param>
        /// <returns>The updater.</returns>
        public static PropertyUpdater GetPropertyUpdater(Type type, string propertyName)
        {
            lock (Updaters)
            {
                if (!Updaters.TryGetValue((type, propertyName), out var updater))
                {
                    var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                    var property = type.GetProperty(propertyName, flags);
                    var field = property == null ? type.GetField(propertyName, flags) : null;
                    if ((property != null && property.CanWrite) || field != null)
                    {
                        updater = new PropertyUpdater(type, property, field);
                    }

                    Updaters[(type, propertyName)] = updater;
                }

                return updater;
            }
        }

        /// <summary>
        /// Sets the value on a target component.
        /// </summary>
        /// <param name="target">The component.</param>
        /// <param name="value">The value.</param>
        public void SetValue(object target, object value)
        {
            if (this.property != null)
            {
                this.property.SetValue(target, value);
            }
            else
            {
                this.field.SetValue(target, value);
            }
        }
    }
}
