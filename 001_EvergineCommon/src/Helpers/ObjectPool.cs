using System.Collections.Generic;

namespace Evergine.Common.Helpers
{
    /// <summary>
    /// Keeps returned objects for reuse. The policy creates new objects and decides whether a
    /// returned one may be kept.
    /// </summary>
    /// <typeparam name="T">The pooled type.</typeparam>
    public class ObjectPool<T>
        where T : class
    {
        private readonly IPooledObjectPolicy<T> policy;
        private readonly Stack<T> items = new Stack<T>();

        public ObjectPool(IPooledObjectPolicy<T> policy)
        {
            this.policy = policy;
        }

        /// <summary>
        /// Gets a kept object, or a new one from the policy when none is kept.
        /// </summary>
        public T Get()
        {
            return this.items.Count > 0 ? this.items.Pop() : this.policy.Create();
        }

        /// <summary>
        /// Returns an object; it is kept when the policy accepts it.
        /// </summary>
        public void Return(T obj)
        {
            if (obj != null && this.policy.Return(obj))
            {
                this.items.Push(obj);
            }
        }

        /// <summary>
        /// Drops every kept object.
        /// </summary>
        public void Clear()
        {
            this.items.Clear();
        }
    }
}
