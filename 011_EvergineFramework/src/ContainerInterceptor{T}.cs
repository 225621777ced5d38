namespace Evergine.Framework
{
    /// <summary>
    /// Generic container interceptor
    /// </summary>
    /// <typeparam name="T">Interception type</typeparam>
    public abstract class ContainerInterceptor<T> : ContainerInterceptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContainerInterceptor{T}"/> class.
        /// </summary>
        public ContainerInterceptor()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// Called when [instanced].
        /// </summary>
        /// <param name="instance">The instance</param>
        public sealed override void OnInstanced(object instance)
        {
            // Callbacks arrive only for mapped types assignable to T, so this cast relies on each
            // instance matching the type it was registered under.
            this.OnInstanced((T)instance);
        }

        /// <summary>
        /// Called when [instanced].
        /// </summary>
        /// <param name="instance">The instance</param>
        protected abstract void OnInstanced(T instance);
    }
}
