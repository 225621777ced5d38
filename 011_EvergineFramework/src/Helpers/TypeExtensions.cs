using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evergine.Framework
{
    /// <summary>
    /// Reflection helpers on types.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Creates one instance of each named type of an assembly; the constructor whose
        /// parameters match the given (type, value) arguments is used. Names the assembly does not
        /// hold are skipped.
        /// </summary>
        /// <typeparam name="T">The type of the instances.</typeparam>
        /// <param name="assembly">The assembly.</param>
        /// <param name="arguments">The constructor arguments.</param>
        /// <param name="typeNames">The full names of the types.</param>
        /// <returns>The instances.</returns>
        public static IEnumerable<T> GetAllInstances<T>(Assembly assembly, (Type Type, object Value)[] arguments, params string[] typeNames)
        {
            var result = new List<T>();
            var argumentTypes = arguments.Select(a => a.Type).ToArray();
            var argumentValues = arguments.Select(a => a.Value).ToArray();
            foreach (var typeName in typeNames)
            {
                var type = assembly.GetType(typeName);
                var constructor = type?.GetConstructor(argumentTypes);
                if (constructor != null && typeof(T).IsAssignableFrom(type))
                {
                    result.Add((T)constructor.Invoke(argumentValues));
                }
            }

            return result;
        }
    }
}
