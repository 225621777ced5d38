using System;
using System.Reflection;
using Evergine.Common.Graphics;

namespace Evergine.Common.Dependencies
{
    /// <summary>
    /// Class that supports the dependencies on ILoadable objects
    /// </summary>
    public class LoadableDependenciesManager
    {
        /// <summary>
        /// Registers the delegate dependency link.
        /// </summary>
        /// <typeparam name="T">The type of the link.</typeparam>
        /// <param name="source">The source dependency object.</param>
        /// <param name="target">The target loadable.</param>
        /// <param name="updateMethodName">Name of the update method.</param>
        /// <param name="parameters">The update method parameters.</param>
        public static void RegisterDelegateDependencyLink<T>(IDependencyObject source, T target, string updateMethodName, params object[] parameters)
            where T : class, ILoadable, IDependencyObject
        {
            // A null target removes any matching link instead of registering one, so passing null
            // clears an existing binding.
            if (target == null)
            {
                UnregisterDelegateDependencyLink<T>(source, target, updateMethodName, parameters);
                return;
            }

            // Reuse an existing link with the same source, method and parameters, so repeated
            // calls retarget it rather than stacking duplicate links.
            var link = FindILoadableDependencyLink<T>(source, updateMethodName, parameters);
            if (link != null)
            {
                link.SetTarget(target);
            }
            else
            {
                MethodInfo method = GetMethod<T>(source, updateMethodName, parameters);

                var dependency = new LoadableDependencyLink<T>(source, target, method, parameters);
                dependency.Register();
            }
        }

        /// <summary>
        /// Gets the update method.
        /// </summary>
        /// <typeparam name="T">The type of the link.</typeparam>
        /// <param name="source">The source dependency object.</param>
        /// <param name="updateMethodName">Name of the update method.</param>
        /// <param name="parameters">The update method parameters.</param>
        /// <returns>Method information.</returns>
        private static MethodInfo GetMethod<T>(IDependencyObject source, string updateMethodName, object[] parameters)
            where T : class, ILoadable, IDependencyObject
        {
            // The update method is looked up with the signature (T, parameter types in order). It
            // must therefore take the target first. The runtime type of each parameter is used,
            // and a null parameter throws on GetType.
            Type[] types = new Type[parameters.Length + 1];
            types[0] = typeof(T);
            for (int i = 0; i < parameters.Length; i++)
            {
                types[i + 1] = parameters[i].GetType();
            }

            // Private and static methods match too. The result is null when no overload fits the
            // types.
            var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
            return source.GetType().GetMethod(updateMethodName, flags, Type.DefaultBinder, types, null);
        }

        /// <summary>
        /// Registers the property dependency link.
        /// </summary>
        /// <typeparam name="T">The type of the link.</typeparam>
        /// <param name="source">The source dependency object.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The dependency link.</returns>
        public static LoadableDependencyLink<T> RegisterPropertyDependencyLink<T>(IDependencyObject source, string propertyName)
            where T : class, ILoadable, IDependencyObject
        {
            Type currentType = source.GetType();
            // GetProperty without binding flags finds only public properties, so propertyName must
            // name one.
            PropertyInfo propertyInfo = currentType.GetProperty(propertyName);
            MethodInfo setMethod = propertyInfo.SetMethod;

            // When the property found on the runtime type has no setter, retry through its
            // declaring type to pick up the setter there.
            if (setMethod == null)
            {
                setMethod = propertyInfo.DeclaringType.GetProperty(propertyName).SetMethod;
            }

            // The link starts without a target and without extra parameters; the property setter
            // serves as the update method.
            var dependency = new LoadableDependencyLink<T>(source, default(T), setMethod, new object[0]);
            dependency.Register();

            return dependency;
        }

        /// <summary>
        /// Unregister the delegate dependency link.
        /// </summary>
        /// <typeparam name="T">The type of the link.</typeparam>
        /// <param name="source">The source dependency object.</param>
        /// <param name="target">The target loadable.</param>
        /// <param name="updateMethodName">Name of the update method.</param>
        /// <param name="parameters">The update method parameters.</param>
        public static void UnregisterDelegateDependencyLink<T>(IDependencyObject source, T target, string updateMethodName, params object[] parameters)
            where T : class, ILoadable, IDependencyObject
        {
            var loadableDependencyLink = FindILoadableDependencyLink<T>(source, updateMethodName, parameters);
            loadableDependencyLink?.Unregister(source);
        }

        /// <summary>
        /// Unregister all dependencies of loadable.
        /// </summary>
        /// <typeparam name="T">Loadable type</typeparam>
        /// <param name="loadable">Loadable to unregister</param>
        public static void Unregister<T>(T loadable)
                        where T : IDependencyObject
        {
            // Skip when the lazy list was never created, so unregistering does not allocate it.
            if (loadable.Dependencies.IsValueCreated)
            {
                // Create a copy to avoid Iterator invalidation
                var iterationCopy = loadable.Dependencies.Value.ToArray();
                foreach (var dependencies in iterationCopy)
                {
                    dependencies.Unregister(loadable);
                }
            }
        }

        /// <summary>
        /// Finds the I loadable dependency link.
        /// </summary>
        /// <typeparam name="T">The type of the link.</typeparam>
        /// <param name="source">The source dependency object.</param>
        /// <param name="updateMethodName">Name of the update method.</param>
        /// <param name="parameters">The update method parameters.</param>
        /// <returns>The dependency</returns>
        private static LoadableDependencyLink<T> FindILoadableDependencyLink<T>(IDependencyObject source, string updateMethodName, params object[] parameters)
            where T : class, ILoadable, IDependencyObject
        {
            MethodInfo method = GetMethod<T>(source, updateMethodName, parameters);

            // Only links of exactly this T can match. Reading Value here may create the lazy list.
            var link = source.Dependencies.Value.Find(x =>
            {
                var boxedLoadableLink = x as LoadableDependencyLink<T>;
                return boxedLoadableLink != null && boxedLoadableLink.IsTheSameLink(source, method, parameters);
            });

            return link as LoadableDependencyLink<T>;
        }
    }
}
