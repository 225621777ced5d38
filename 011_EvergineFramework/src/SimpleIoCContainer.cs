/*
 * Implements the dependency registry that Container wraps. Each registered type maps to a list of
 * factory delegates, and the same delegate is also filed under every interface and base type of
 * the registered type, so resolving an abstraction finds the concrete registration. Resolving a
 * single type requires exactly one factory under that key. Lazy registrations build their instance
 * through a public constructor whose parameters are resolved recursively through the same
 * registry. Open generic registrations store only the implementation type, and a closed generic is
 * registered from it on first resolve; matching interceptors are notified on register, instantiate
 * and unregister.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Evergine.Framework
{
    /// <summary>
    /// Simple IoC container
    /// </summary>
    internal class SimpleIoCContainer : IDisposable
    {
        /// <summary>
        /// Factories take no arguments; a call returns a cached instance, a new one, or, for open
        /// generic registrations, the implementation Type itself.
        /// </summary>
        private delegate object FactoryMethod();
        private delegate Type[] ImplementedServiceTypesGetter(Type type);
        /// <summary>
        /// The key is any type a registration can be resolved by: the mapped type itself and each
        /// of its interfaces and base types, including object. A list longer than one means several
        /// registrations share that abstraction, which ResolveMany accepts and ResolveOne rejects.
        /// </summary>
        private IDictionary<Type, List<FactoryMethod>> factoryMethodsRegistry;
        private List<ContainerInterceptor> interceptors;
        private ImplementedServiceTypesGetter GetImplementedTypes;

        /// <summary>
        /// Simple IoC container constructor
        /// </summary>
        public SimpleIoCContainer()
        {
            this.factoryMethodsRegistry = new Dictionary<Type, List<FactoryMethod>>();
            this.interceptors = new List<ContainerInterceptor>();
            this.GetImplementedTypes = SimpleIoCServiceType.GetImplementedServiceTypes;
        }

        /// <summary>
        /// Add interceptor
        /// </summary>
        /// <param name="interceptor">Container interceptor</param>
        public void AddInterceptor(ContainerInterceptor interceptor)
        {
            this.interceptors.Add(interceptor);
        }

        /// <summary>
        /// Checks if registered
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>If reigstered returns <see langword="true"/> otherwise <see langword="false"/></returns>
        public bool IsRegistered(Type type)
        {
            return this.factoryMethodsRegistry.ContainsKey(type);
        }

        /// <summary>
        /// Register a singleton instance
        /// </summary>
        /// <typeparam name="TImplementation">Type of singleton</typeparam>
        /// <param name="instance">Singleton instance</param>
        public void RegisterSingletonInstance<TImplementation>(object instance)
        {
            Type type = typeof(TImplementation);
            // This also throws when the type is already a key because it is an interface or base
            // of an earlier registration, since those keys live in the same dictionary.
            this.FailIfRegistered(type);
            FactoryMethod factoryMethod = this.CreateFactoryMethodForInstance(instance);
            this.RegisterFactoryForType(type, factoryMethod);
            // Interceptors get OnRegistered first (from RegisterFactoryForType) and then
            // OnInstanced straight away, because the instance already exists.
            this.CallInterceptorsWhenInstanced(type, instance);
        }

        /// <summary>
        /// Register a singleton type
        /// </summary>
        /// <param name="mapped_type">Type to register</param>
        /// <param name="imp_type">Implementation type</param>
        /// <param name="factoryDelegate">Factory method to instantiate instance. If it is null the default action will invoke the constructor with <see langword="new"/></param>
        public void RegisterLazySingleton(Type mapped_type, Type imp_type, Func<object> factoryDelegate = null, bool reuse = true)
        {
            this.FailIfRegistered(mapped_type);
            // A supplied delegate is called on every resolve, so the reuse flag, caching, cycle
            // detection and the OnInstanced notification apply only to the constructor-based path.
            FactoryMethod factoryMethod = (factoryDelegate != null) ? () => factoryDelegate() : this.CreateFactoryMethodForType(mapped_type, imp_type, reuse);
            this.RegisterFactoryForType(mapped_type, factoryMethod);
        }

        /// <summary>
        /// Resolve type
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Type instance</returns>
        public object ResolveOne(Type type)
        {
            // This runs before the registration check so that a closed generic such as IRepo<int>
            // can be served by an open IRepo<> registration.
            this.RegisterFromGenericIfNecessary(type);
            if (!this.IsRegistered(type))
            {
                return null;
            }

            // Example: with classes A and B both implementing IService, the IService key holds two
            // factories and resolving it throws, while resolving A or B works.
            this.FailIfExistsMoreThanOneItemRegistered(type);
            return this.factoryMethodsRegistry[type].First()();
        }

        private void RegisterFromGenericIfNecessary(Type type)
        {
            if (type.IsConstructedGenericType && !this.IsRegistered(type))
            {
                Type genericTypeDef = type.GetGenericTypeDefinition();
                if (!this.IsRegistered(genericTypeDef))
                {
                    return;
                }

                // The open registration's factory returns its implementation Type (see
                // CreateFactoryMethodForType), e.g. Repo<>. Closing it with the requested
                // arguments gives Repo<int>, which is registered as a reused lazy singleton under
                // IRepo<int>.
                Type implType = ((Type)this.ResolveOne(genericTypeDef)).MakeGenericType(
                    type.GetGenericArguments());
                this.RegisterLazySingleton(type, implType);
            }
        }

        /// <summary>
        /// Resolve registered types
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Registered types</returns>
        public IEnumerable<object> ResolveMany(Type type)
        {
            if (!this.IsRegistered(type))
            {
                return new List<object>();
            }

            // Select is deferred: the factories run each time the result is enumerated, so
            // non-reused registrations give new objects on every pass.
            return this.factoryMethodsRegistry[type].Select(factoryMethod => factoryMethod());
        }

        /// <summary>
        /// Resolve registered types
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <returns>Registered types</returns>
        public IEnumerable<T> ResolveMany<T>()
        {
            Type type = typeof(T);

            if (!this.IsRegistered(type))
            {
                // Unlike the non-generic overload, an unknown type yields null here rather than an
                // empty sequence.
                return null;
            }

            return this.factoryMethodsRegistry[type].Select(factoryMethod => (T)factoryMethod());
        }

        public void UnregisterSingleton(Type imp_type)
        {
            // The dictionary indexer throws KeyNotFoundException for a type never registered. Only
            // the first factory under the key is removed, and that same delegate is then taken out
            // of every interface and base type list.
            FactoryMethod factoryMethod = this.factoryMethodsRegistry[imp_type][0];
            if (this.factoryMethodsRegistry[imp_type].Count == 1)
            {
                this.factoryMethodsRegistry.Remove(imp_type);
            }
            else
            {
                this.factoryMethodsRegistry[imp_type].Remove(factoryMethod);
            }
            this.UnregisterSingletonOnImplementedTypes(imp_type, factoryMethod);

            this.CallInterceptorsWhenUnregistered(imp_type);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            this.interceptors.Clear();
            this.factoryMethodsRegistry.Clear();
        }

        private void RegisterFactoryForType(Type mapped_type, FactoryMethod factoryMethod)
        {
            // This replaces any list under the mapped key; the FailIfRegistered check done by both
            // callers keeps it from dropping another registration.
            this.factoryMethodsRegistry[mapped_type] = new List<FactoryMethod>() { factoryMethod };
            this.RegisterSingletonOnImplementedTypes(mapped_type, factoryMethod);
            this.CallInterceptorsWhenRegistered(mapped_type);
        }

        private void RegisterSingletonOnImplementedTypes(Type mapped_type, FactoryMethod factoryMethod)
        {
            // Unlike the mapped key, these keys are shared, so the factory is appended when
            // another registration has already filed itself there.
            foreach (Type type in this.GetImplementedTypes(mapped_type))
            {
                if (this.IsRegistered(type))
                {
                    this.factoryMethodsRegistry[type].Add(factoryMethod);
                }
                else
                {
                    this.factoryMethodsRegistry[type] = new List<FactoryMethod>() { factoryMethod };
                }
            }
        }

        private void UnregisterSingletonOnImplementedTypes(Type imp_type, FactoryMethod factoryMethod)
        {
            foreach (Type type in this.GetImplementedTypes(imp_type))
            {
                // A key holding a single factory is removed whole; otherwise only this delegate is
                // taken out of its list.
                if (this.factoryMethodsRegistry[type].Count == 1)
                {
                    this.factoryMethodsRegistry.Remove(type);
                }
                else
                {
                    this.factoryMethodsRegistry[type].Remove(factoryMethod);
                }
            }
        }

        private FactoryMethod CreateFactoryMethodForType(Type mapped_type, Type imp_type, bool reuse)
        {
            // mapped_type can be TService<> and imp_type can be TImpl<>, in this cases only is cached the registration data
            if (mapped_type.ContainsGenericParameters)
            {
                // Open generic types can't be constructed, so the factory hands back the
                // implementation type for RegisterFromGenericIfNecessary to close later.
                return () => imp_type;
            }

            // Detect dependency loop
            var resolving = new ThreadLocal<bool>(false);

            FactoryMethod factoryMethod;
            if (reuse)
            {
                // Captured by the closure, so the first successful construction is cached for the
                // life of this registration and every later resolve returns it.
                object instance = null;
                factoryMethod = () =>
                {
                    // The flag is true only while this same registration is being constructed on
                    // the current thread, meaning a chain of constructor parameters led back to
                    // it, e.g. A needs B and B needs A.
                    if (resolving.Value)
                    {
                        throw new InvalidOperationException($"Detected dependency on '{mapped_type.Name}'." +
                            $" Please break the dependency cycle in source, or register an instance of it manually.");
                    }

                    if (instance == null)
                    {
                        // Invoke constructor
                        resolving.Value = true;
                        try
                        {
                            instance = this.InvokeBestConstructor(imp_type);
                        }
                        finally
                        {
                            // Reset in finally so a failed construction doesn't leave the flag
                            // set; with instance still null, the next resolve tries again.
                            resolving.Value = false;
                        }
                        // Notified once per cached instance, after the flag is cleared and
                        // instance is set, so an interceptor that resolves this type again gets
                        // the cached object instead of a cycle error.
                        this.CallInterceptorsWhenInstanced(mapped_type, instance);
                    }

                    return instance;
                };
            }
            else
            {
                factoryMethod = () =>
                {
                    if (resolving.Value)
                    {
                        throw new InvalidOperationException($"Detected dependency on '{mapped_type.Name}'." +
                            $" Please break the dependency cycle in source, or register an instance of it manually.");
                    }

                    // Invoke constructor
                    resolving.Value = true;
                    object instance;
                    try
                    {
                        instance = this.InvokeBestConstructor(imp_type);
                    }
                    finally
                    {
                        resolving.Value = false;
                    }
                    // Every call builds and announces a fresh object.
                    this.CallInterceptorsWhenInstanced(mapped_type, instance);
                    return instance;
                };
            }

            return factoryMethod;
        }

        private object InvokeBestConstructor(Type type)
        {
            // Public constructors are tried from most to fewest parameters, and the first whose
            // every parameter resolves to a non-null value is invoked. Example: with Foo(A a, B b)
            // and Foo(A a) and only A registered, resolving B gives null, so Foo(A a) is used.
            foreach (ConstructorInfo constructor in type.GetConstructors().OrderByDescending(x => x.GetParameters().Length).ToList())
            {
                var parameters = constructor.GetParameters();
                var parameterValues = new object[parameters.Length];
                bool failed = false;
                for (int i = 0; i < parameters.Length; ++i)
                {
                    var parameter = parameters[i];
                    // Exceptions from resolving a parameter, such as an ambiguous or cyclic
                    // dependency, propagate rather than moving on to the next constructor.
                    parameterValues[i] = this.ResolveOne(parameter.ParameterType);
                    if (parameterValues[i] == null)
                    {
                        failed = true;
                        break;
                    }
                }

                if (!failed)
                {
                    return constructor.Invoke(parameterValues);
                }
            }

            // Reached when the type has no public constructor or every one has a parameter that
            // can't be resolved.
            throw new InvalidOperationException("There is no suitable constructor for type " + type.Name +
                " that accepts the dependencies stored in the container. Probably a dependency has to be registered first.");
        }

        private FactoryMethod CreateFactoryMethodForInstance(object instance)
        {
            // Used for directly registered instances; each resolve returns that same object.
            return () => instance;
        }

        private void FailIfRegistered(Type type)
        {
            if (this.IsRegistered(type))
            {
                throw new InvalidOperationException("There is an item already registered for type " + type.Name + ".");
            }
        }

        private void FailIfExistsMoreThanOneItemRegistered(Type type)
        {
            if (this.factoryMethodsRegistry[type].Count() > 1)
            {
                throw new InvalidOperationException("The type " + type.Name + " is too generic to be resolved," +
                        " as there is more than one concrete service registered that implements it." +
                        " Use a more specific one.");
            }
        }

        private void CallInterceptorsWhenRegistered(Type implementationType)
        {
            foreach (var interceptor in this.GetInterceptors(implementationType))
            {
                // Both the GetInterceptors filter and this assignability check must pass; an
                // interceptor built without a type argument holds object and so passes this check
                // for every type.
                if (interceptor.Type.IsAssignableFrom(implementationType))
                {
                    interceptor.OnRegistered(implementationType);
                }
            }
        }

        private void CallInterceptorsWhenInstanced(Type implementationType, object instance)
        {
            foreach (var interceptor in this.GetInterceptors(implementationType))
            {
                if (interceptor.Type.IsAssignableFrom(implementationType))
                {
                    interceptor.OnInstanced(instance);
                }
            }
        }

        private void CallInterceptorsWhenUnregistered(Type implementationType)
        {
            foreach (var interceptor in this.GetInterceptors(implementationType))
            {
                if (interceptor.Type.IsAssignableFrom(implementationType))
                {
                    interceptor.OnUnregistered(implementationType);
                }
            }
        }

        private IEnumerable<ContainerInterceptor> GetInterceptors(Type implementationType)
        {
            foreach (var interceptor in this.interceptors)
            {
                if (Evergine.Common.Helpers.ReflectionHelper.IsAssignableFrom(interceptor.Type, implementationType))
                {
                    yield return interceptor;
                }
            }
        }
    }

    /// <summary>
    /// Lists the extra keys under which a registration is filed: all interfaces, then the chain of
    /// base types.
    /// </summary>
    internal static class SimpleIoCServiceType
    {
        public static Type[] GetImplementedServiceTypes(Type type)
        {
            List<Type> types = new List<Type>();
            // GetInterfaces includes interfaces inherited from base types and from other
            // interfaces. Example: for class Foo : Bar, IFoo the result is IFoo plus Bar's
            // interfaces, then Bar and object.
            types.AddRange(type.GetInterfaces());
            _ListParentTypesOf(type, ref types);

            return types.ToArray();
        }

        static void _ListParentTypesOf(Type type, ref List<Type> types)
        {
            // Interfaces and object have no base type, so for an interface only its interfaces are
            // listed.
            if (type.BaseType == null)
            {
                return;
            }

            Type parentType = type.BaseType;

            types.Add(parentType);
            _ListParentTypesOf(parentType, ref types);
        }
    }
}
