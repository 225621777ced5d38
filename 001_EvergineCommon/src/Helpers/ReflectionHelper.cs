using System;
using System.Reflection;

namespace Evergine.Common.Helpers
{
    /// <summary>
    /// Reflection queries shared by the engine.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Gets whether a value of type <paramref name="from"/> can be assigned to <paramref name="to"/>.
        /// </summary>
        public static bool IsAssignableFrom(Type to, Type from)
        {
            return to != null && from != null && to.GetTypeInfo().IsAssignableFrom(from.GetTypeInfo());
        }

        /// <summary>
        /// Gets the type name of an object as "Namespace.Type, Assembly", which
        /// <see cref="Type.GetType(string)"/> resolves without an assembly version.
        /// </summary>
        public static string GetTypeName(object instance)
        {
            return GetTypeName(instance.GetType());
        }

        public static string GetTypeName(Type type)
        {
            return $"{type.FullName}, {type.GetTypeInfo().Assembly.GetName().Name}";
        }

        /// <summary>
        /// Gets the type name qualified by the simple assembly name (no version, culture or key).
        /// </summary>
        public static string GetSimpleAssemblyQualifiedName(this Type type) => GetTypeName(type);
    }
}
