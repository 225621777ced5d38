namespace Evergine.Common.Collections;

using System;

/// <summary>
/// High-performance structure that represents a last-in, first-out (LIFO) collection of elements for unmanaged types by using a dynamic array.
/// </summary>
/// <typeparam name="T">Unmanaged type of the element to store in the collection.</typeparam>
public struct FastStack<T>
    where T : unmanaged
{
    /// <summary>
    /// As a struct, copies share this array until one of them grows it, while each keeps its own
    /// count.
    /// </summary>
    private T[] data;
    private int count;

    /// <summary>
    /// Gets the number of elements in the <see cref="FastStack{T}"/>.
    /// </summary>
    /// <value>
    /// The count.
    /// </value>
    public int Count => this.count;

    /// <summary>
    /// Initializes a new instance of the <see cref="FastStack{T}"/> struct.
    /// </summary>
    /// <param name="initialCapacity">Initial capacity.</param>
    public FastStack(int initialCapacity)
    {
        this.data = new T[initialCapacity];
        this.count = 0;
    }

    /// <summary>
    /// Inserts an object at the top of the <see cref="FastStack{T}"/>.
    /// </summary>
    /// <param name="value">The object to push onto the <see cref="FastStack{T}"/>.</param>
    public void Push(T value)
    {
        // Capacity doubles when full, keeping pushes amortised constant time. Example: capacity 4
        // grows to 8 on the fifth push.
        if (this.Count == this.data.Length)
        {
            Array.Resize(ref this.data, Math.Max(1, this.data.Length * 2));
        }

        // Post-increment writes at the old count, leaving count on the next free slot.
        this.data[this.count++] = value;
    }

    /// <summary>
    /// Removes and returns the object at the top of the <see cref="FastStack{T}"/>.
    /// </summary>
    /// <returns>The object removed from the top of the <see cref="FastStack{T}"/>.</returns>
    public T Pop() => this.data[--this.count];

    /// <summary>
    /// Returns the object at the top of the <see cref="FastStack{T}"/> without removing it.
    /// </summary>
    /// <returns>The object at the top of the <see cref="FastStack{T}"/>.</returns>
    public T Peek() => this.data[this.count - 1];

    /// <summary>
    /// Resets the <see cref="FastStack{T}"/>.
    /// </summary>
    public void Clear() => this.count = 0;
}
