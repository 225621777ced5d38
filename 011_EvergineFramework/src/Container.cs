using System;
using System.Collections.Generic;

namespace Evergine.Framework
{
    /// <summary>
    /// Container class
    /// </summary>
    public class Container : IDisposable
    {
        /// <summary>
        /// Every public member forwards to this inner container; this class adds the Scene, Entity
        /// and Component type check and the interceptor ownership check.
        /// </summary>
        private SimpleIoCContainer iocContainer;

        /// <summary>
        /// Container constructor
        /// </summary>
        public Container()
        {
            // The container registers itself, so Resolve<Container>() returns this instance and
            // constructors taking a Container can be satisfied. Because registration also covers
            // base types and interfaces, IDisposable and object become registered keys here too.
            this.iocContainer = new SimpleIoCContainer();

            // Register this instance
            this.RegisterInstance(this);
        }

        /// <summary>
        /// Container invalid types (Scene, Entity, Component)
        /// </summary>
        private static List<Type> invalidTypes = new List<Type>()
        {
            typeof(Scene),
            typeof(Entity),
            typeof(Component)
        };

        /// <summary>
        /// Register an singleton instance
        /// </summary>
        /// <typeparam name="TImplementation">Type of singleton</typeparam>
        /// <param name="instance">Singleton instance</param>
        public void RegisterInstance<TImplementation>(TImplementation instance)
        {
            // A null instance registers nothing: constructor selection treats a null resolve
            // result as a missing dependency, and Resolve gives null as for a type never registered.
            if (instance == null)
            {
                return;
            }

            // The check uses the generic argument, not the runtime type of the instance.
            this.FailIfInvalidType<TImplementation>();
            this.iocContainer.RegisterSingletonInstance<TImplementation>(instance);
        }

        /// <summary>
        /// Register a singleton type
        /// </summary>
        /// <param name="type">Type to register</param>
        /// <param name="factoryDelegate">Factory method to instantiate instance. If it is null the default action will invoke the constructor with <see langword="new"/></param>
        /// <param name="reuse">if set to <c>false</c> a new object per dependency will be returned.</param>
        public void Register(Type type, Func<object> factoryDelegate = null, bool reuse = true)
        {
            // The type is registered as both the mapped type and the implementation type.
            this.Register(type, type, factoryDelegate, reuse);
        }

        /// <summary>
        /// Register a singleton type
        /// </summary>
        /// <param name="mapped_type">Type to register</param>
        /// <param name="imp_type">Implementation type</param>
        /// <param name="factoryDelegate">Factory method to instantiate instance. If it is null the default action will invoke the constructor with <see langword="new"/></param>
        /// <param name="reuse">if set to <c>false</c> a new object per dependency will be returned.</param>
        public void Register(Type mapped_type, Type imp_type, Func<object> factoryDelegate = null,  bool reuse = true)
        {
            // Scene, Entity, Component and their subclasses are rejected as the mapped type.
            this.FailIfInvalidType(mapped_type);
            // Nothing is constructed here. This throws if mapped_type is already a key, including
            // when it was added as a base type or interface of an earlier registration.
            this.iocContainer.RegisterLazySingleton(mapped_type, imp_type, factoryDelegate, reuse);
        }

        /// <summary>
        /// Resolve type
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Type instance</returns>
        public object Resolve(Type type)
        {
            // Returns null when nothing is registered for the type. Throws when several
            // registrations implement it.
            return this.iocContainer.ResolveOne(type);
        }

        /// <summary>
        /// Resolve registered types
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Registered types</returns>
        public IEnumerable<object> ResolveMany(Type type)
        {
            // The sequence is lazy: every enumeration calls the factories again. It is empty when
            // the type is not registered.
            return this.iocContainer.ResolveMany(type);
        }

        /// <summary>
        /// Unregister a registered type
        /// </summary>
        /// <param name="type">Type</param>
        public void Unregister(Type type)
        {
            // Also removes this registration from the lists kept under its base types and
            // interfaces. The type must be a registered key.
            this.iocContainer.UnregisterSingleton(type);
        }

        /// <summary>
        /// Checks if registered
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>If reigstered returns <see langword="true"/> otherwise <see langword="false"/></returns>
        public bool IsRegistered(Type type)
        {
            // Also true for any interface or base type of a registered type. For example, object
            // is true once anything is registered.
            return this.iocContainer.IsRegistered(type);
        }

        /// <summary>
        /// Register an interceptor
        /// </summary>
        /// <param name="containerInterceptor">Container interceptor</param>
        public void RegisterInterceptor(ContainerInterceptor containerInterceptor)
        {
            // An interceptor can belong to only one container. The Container property marks that
            // ownership.
            if (containerInterceptor.Container != null)
            {
                throw new InvalidOperationException("The interceptor is already registered to a container");
            }

            containerInterceptor.Container = this;
            this.iocContainer.AddInterceptor(containerInterceptor);
        }

        private void FailIfInvalidType(Type implementationType)
        {
            foreach (Type invalidType in invalidTypes)
            {
                if ((implementationType == invalidType) ||
                    (implementationType.IsSubclassOf(invalidType)))
                {
                    string exceptionMessage =
                        "The type " + implementationType.Name + " is not permited to be used in IoC container";

                    if (implementationType.Name != "type")
                    {
                        exceptionMessage += ", because it is a type.";
                    }

                    throw new InvalidOperationException(exceptionMessage);
                }
            }
        }

        #region Old method

        /// <summary>
        /// Resolve type
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <returns>Type instance</returns>
        public T Resolve<T>()
        {
            return (T)this.Resolve(typeof(T));
        }

        /// <summary>
        /// Resolve registered types
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <returns>Registered types</returns>
        public IEnumerable<T> ResolveMany<T>()
        {
            return this.iocContainer.ResolveMany<T>();
        }

        /// <summary>
        /// Unregister a registered type
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        public void Unregister<T>()
        {
            this.Unregister(typeof(T));
        }

        /// <summary>
        /// Unregister a registered type
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        public void Unregister<T>(T instance)
        {
            // The instance argument is not used; only T selects what is removed.
            this.Unregister(typeof(T));
        }

        /// <summary>
        /// Checks if registered
        /// </summary>
        /// <typeparam name="T">Type</typeparam>
        /// <returns>If reigstered returns <see langword="true"/> otherwise <see langword="false"/></returns>
        public bool IsRegistered<T>()
        {
            return this.IsRegistered(typeof(T));
        }

        /// <summary>
        /// Fail if invalid type
        /// </summary>
        /// <typeparam name="TImplementation">Implementation type</typeparam>
        private void FailIfInvalidType<TImplementation>()
        {
            this.FailIfInvalidType(typeof(TImplementation));
        }

        /// <summary>
        /// Register a type
        /// </summary>
        /// <typeparam name="TImplementation">Implementation type to register</typeparam>
        /// <param name="factoryDelegate">Factory delegate. The default behaviour is to invoke the constructor with <see langword="new"/></param>
        /// <param name="reuse">If set to <c>false</c> the the container will register the TService as singleton.</param>  
        public void Register<TImplementation>(Func<TImplementation> factoryDelegate = null, bool reuse = true)
        {
            // The typed delegate is wrapped into a Func<object>. A null delegate stays null, so
            // constructor selection is used instead.
            this.Register(
                typeof(TImplementation),
                (factoryDelegate != null) ? () => factoryDelegate() : null,
                reuse);
        }

        /// <summary>
        /// Register a service with their implementation.
        /// </summary>
        /// <typeparam name="T">The service type used when registering the implementation.</typeparam>
        /// <typeparam name="TImplementation">The service implementation type.</typeparam>
        /// <param name="factoryDelegate">Factory delegate. The default behaviour is to invoke the constructor with <see langword="new"/></param>
        /// <param name="reuse">If set to <c>false</c> the the container will register the TService as singleton.</param>  
        public void Register<T, TImplementation>(Func<TImplementation> factoryDelegate = null, bool reuse = true)
        {
            this.Register(
                typeof(T),
                typeof(TImplementation),
                (factoryDelegate != null) ? () => factoryDelegate() : null,
                reuse);
        }

        /// <summary>
        /// Register a singleton type
        /// </summary>
        /// <typeparam name="TImplementation">Implementation type to register</typeparam>
        /// <param name="singleton">if set to <see langword="true"/> a singleton.</param>
        [Obsolete("Use Register<TImplementation>() method instead")]
        public void RegisterType<TImplementation>(bool singleton = true)
            where TImplementation : new()
        {
            // The singleton flag is passed through as reuse.
            this.Register<TImplementation>(null, singleton);
        }

        /// <summary>
        /// Register a singleton type
        /// </summary>
        /// <typeparam name="TImplementation">Implementation type to register</typeparam>
        /// <param name="factoryMethod">Factory method</param>
        [Obsolete("Use Register<TImplementation>(Func<object> factoryDelegate) method instead")]
        public void RegisterFactoryDelegate<TImplementation>(Func<TImplementation> factoryMethod)
        {
            // Forwards with reuse left at its default of true.
            this.Register(factoryMethod);
        }
        #endregion

        /// <inheritdoc/>
        public void Dispose()
        {
            // Clears interceptors and registrations only. Registered instances are not disposed.
            this.iocContainer?.Dispose();
        }
    }
}
