using System;
using System.Collections.Generic;

namespace Evergine.Common.Collections
{
    /// <summary>
    /// A list that exposes its backing array, so callers can iterate and take element references
    /// without copies. Only the first <see cref="Count"/> items are valid.
    /// </summary>
    /// <typeparam name="T">The element type.</typeparam>
    public class FastList<T> : IEnumerable<T>
    {
        public T[] Items;

        public int Count;

        public FastList()
            : this(4)
        {
        }

        public FastList(int capacity)
        {
            this.Items = new T[Math.Max(1, capacity)];
        }

        public ref T this[int index] => ref this.Items[index];

        public void Add(T item)
        {
            if (this.Count == this.Items.Length)
            {
                Array.Resize(ref this.Items, this.Items.Length * 2);
            }

            this.Items[this.Count++] = item;
        }

        /// <summary>
        /// Removes the first occurrence of the item, keeping the order of the rest.
        /// </summary>
        public bool Remove(T item)
        {
            int index = Array.IndexOf(this.Items, item, 0, this.Count);
            if (index < 0)
            {
                return false;
            }

            this.Count--;
            if (index < this.Count)
            {
                Array.Copy(this.Items, index + 1, this.Items, index, this.Count - index);
            }

            this.Items[this.Count] = default;
            return true;
        }

        /// <summary>
        /// Empties the list, releasing references to the items.
        /// </summary>
        public void Clear()
        {
            Array.Clear(this.Items, 0, this.Count);
            this.Count = 0;
        }

        public T[] ToArray()
        {
            var result = new T[this.Count];
            Array.Copy(this.Items, result, this.Count);
            return result;
        }

        /// <summary>
        /// Enumerates the first <see cref="Count"/> items.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return this.Items[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
