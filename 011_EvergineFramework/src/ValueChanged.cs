using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Arguments of a value change: the old and the new value.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    public class ValueChanged<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueChanged{T}"/> class.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public ValueChanged(T oldValue, T newValue)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        /// <summary>
        /// Gets the old value.
        /// </summary>
        public T OldValue { get; }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        public T NewValue { get; }
    }
}
