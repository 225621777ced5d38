using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Container interceptor
    /// </summary>
    public abstract class ContainerInterceptor
    {
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public Type Type { get; private set; }

        /// <summary>
        /// Gets the container.
        /// </summary>
        /// <value>The container.</value>
        public Container Container { get; internal set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerInterceptor"/> class.
        /// </summary>
        public ContainerInterceptor()
        {
            // With object as the type, the interceptor receives callbacks for every registered
            // type.
            this.Type = typeof(object);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerInterceptor"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public ContainerInterceptor(Type type)
        {
            // Only callbacks for mapped types assignable to this type reach the interceptor.
            // Container stays null until RegisterInterceptor assigns it.
            this.Type = type;
        }

        /// <summary>
        /// Called when [registred].
        /// </summary>
        /// <param name="type">The type</param>
        public abstract void OnRegistered(Type type);

        /// <summary>
        /// Called when [unregistered].
        /// </summary>
        /// <param name="type">The type</param>
        public abstract void OnUnregistered(Type type);

        /// <summary>
        /// Called when [instanced].
        /// </summary>
        /// <param name="instance">The instance</param>
        public abstract void OnInstanced(object instance);
    }
}
