using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// Dependency Tree Resolver
    /// </summary>
    public static class DependencyResolver
    {
        /// <summary>
        /// Holds one TypeResolver per concrete type, shared by all instances and threads.
        /// </summary>
        private static ConcurrentDictionary<Type, TypeResolver> typeResolvers;

        /// <summary>
        /// Initializes static members of the <see cref="DependencyResolver"/> class.
        /// </summary>
        static DependencyResolver()
        {
            typeResolvers = new ConcurrentDictionary<Type, TypeResolver>();
        }

        /// <summary>
        /// Resolves the dependencies.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>True if dependencies are resolved</returns>
        public static bool ResolveDependencies(DependencyObject instance)
        {
            var type = instance.GetType();

            TypeResolver typeResolver;
            // Keyed by the runtime type, not the declared one, so each subclass gets its own
            // resolver. If another thread adds the type first, TryAdd returns false and this call
            // uses the resolver it built.
            if (!typeResolvers.TryGetValue(type, out typeResolver))
            {
                typeResolver = new TypeResolver(type);
                typeResolvers.TryAdd(type, typeResolver);
            }

            return typeResolver.ResolveDependencies(instance);
        }
    }
}
