using System;
using System.Collections.Generic;

namespace Evergine.Framework.Helpers.Collections
{
    /// <summary>
    /// Hands out items made by the allocator and reuses released ones in FIFO order. Disposing the
    /// pool disposes, once, every item the allocator made that implements IDisposable.
    /// </summary>
    public class SimplePool<T> : DisposableObject
    {
        private readonly Func<T> allocator;
        private readonly Queue<T> freeItems = new Queue<T>();
        private readonly Queue<T> allItems = new Queue<T>();

        public SimplePool(Func<T> allocator)
        {
            this.allocator = allocator ?? throw new ArgumentNullException(nameof(allocator));
        }

        public T RetrieveItem()
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException("This pool is disposed");
            }

            T item;
            if (this.freeItems.Count == 0)
            {
                item = this.allocator();

                // Recorded once, when made, whether or not the item is released later, so Destroy
                // can reach items callers still hold.
                this.allItems.Enqueue(item);
            }
            else
            {
                item = this.freeItems.Dequeue();
            }

            return item;
        }

        public void ReleaseItem(T item)
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException("This pool is disposed");
            }

            // The item is not checked against the pool; whatever is passed is queued for reuse.
            this.freeItems.Enqueue(item);
        }

        protected override void Destroy()
        {
            foreach (T value in this.allItems)
            {
                if (value is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }

            this.allItems.Clear();
            this.freeItems.Clear();
        }
    }
}
