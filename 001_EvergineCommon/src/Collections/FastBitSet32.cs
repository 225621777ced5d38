namespace Evergine.Common.Collections;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;

/// <summary>
/// Holds up to 32 flags packed in one uint; bit i set means index i is in the set. Indices must be
/// 0..31, since C# masks shift counts to five bits, so 32 acts as 0 and 33 as 1.
/// </summary>
public struct FastBitSet32 : IEnumerable<int>, IEquatable<FastBitSet32>
{
    private uint data;
    private const int MaxIndex = 31;

    /// <summary>
    /// Gets the Integer which represents the internal state of the FastBitSet32.
    /// </summary>
    public uint Value => this.data;

    /// <summary>
    /// Initializes a new instance of the <see cref="FastBitSet32" /> structure, with the provided initial value.
    /// </summary>
    /// <param name="initialValue">The initial value (0 by default).</param>
    public FastBitSet32(uint initialValue = 0)
    {
        this.data = initialValue;
    }

    /// <summary>
    /// Indexer. Gets or sets the value of a given bit.
    /// </summary>
    /// <param name="index">The bit index (0-31).</param>
    /// <returns>True if the bit is set; False otherwise.</returns>
    public bool this[int index]
    {
        // Example: data 0b1010 reads true for indices 1 and 3 only.
        get => (this.data & (1 << index)) != 0;
        set
        {
            // Unsigned mask, so ~bit stays a uint and can be and-ed into data.
            var bit = 1u << index;
            if (value)
            {
                this.data |= bit;
            }
            else
            {
                this.data &= ~bit;
            }
        }
    }

    /// <summary>
    /// Sets the value of a given bit to 1.
    /// </summary>
    /// <param name="index">The bit index (0-31).</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Set(int index)
    {
        this.data |= 1u << index;
    }

    /// <summary>
    /// Sets the value of a given bit to 0.
    /// </summary>
    /// <param name="index">The bit index (0-31).</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Clear(int index)
    {
        this.data &= ~(1u << index);
    }

    /// <summary>
    /// Resets all the bits to 0.
    /// </summary>
    public void Reset()
    {
        this.data = 0;
    }

    /// <summary>
    /// Gets an enumerator that enumerates all active bits.
    /// </summary>
    /// <returns>The enumerator.</returns>
    public BitEnumerator GetEnumerator()
    {
        // Returns the struct enumerator so foreach over a FastBitSet32 allocates nothing; the
        // interface versions below box it.
        return new BitEnumerator(data);
    }

    IEnumerator<int> IEnumerable<int>.GetEnumerator()
    {
        return new BitEnumerator(this.data);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new BitEnumerator(this.data);
    }

    /// <summary>
    /// Representation of the FastBitSet32 as a String.
    /// </summary>
    /// <returns>A string.</returns>
    public override string ToString()
    {
        // Convert.ToString drops leading zeros, so padding keeps all 32 bits visible with bit 31
        // leftmost. Example: 5 gives 29 zeros followed by 101.
        return Convert.ToString(this.data, 2).PadLeft(32, '0');
    }

    /// <summary>
    /// Determines whether this instance and another specified object have the same value.
    /// </summary>
    /// <returns>True if the value of the other parameter is the same as the value of this instance; otherwise, false.</returns>
    public bool Equals(FastBitSet32 other)
    {
        return this.data == other.data;
    }

    /// <summary>
    /// Determines whether this instance and a specified object have the same value.
    /// </summary>
    /// <returns>True if obj is a FastBitSet32 and its value is the same as this instance; otherwise, false.</returns>
    public override bool Equals(object obj)
    {
        if (obj is FastBitSet32 bitset)
        {
            return this.Equals(bitset);
        }

        return false;
    }

    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    public override int GetHashCode()
    {
        // The raw bits act as the hash, so equal sets always hash equally.
        return (int)this.data;
    }

    /// <summary>
    /// Returns whether two FastBitSet32 instances are equal.
    /// </summary>
    /// <returns>The result of the comparison.</returns>
    public static bool operator ==(FastBitSet32 left, FastBitSet32 right)
    {
        return left.Equals(right);
    }

    /// <summary>
    /// Returns whether two FastBitSet32 instances are not equal.
    /// </summary>
    /// <returns>The result of the comparison.</returns>
    public static bool operator !=(FastBitSet32 left, FastBitSet32 right)
    {
        return !left.Equals(right);
    }

    /// <summary>
    /// Combines the specified FastBitSets using a bitwise or operation.
    /// </summary>
    /// <param name="left">The left FastBitSet</param>
    /// <param name="right">The right FastBitSet</param>
    /// <returns>The combination result</returns>
    public static FastBitSet32 operator |(FastBitSet32 left, FastBitSet32 right)
    {
        return new FastBitSet32(left.data | right.data);
    }

    /// <summary>
    /// Yields indices of set bits in ascending order from its own copy of the bits, so changes to
    /// the set after creation are not seen.
    /// </summary>
    public struct BitEnumerator : IEnumerator<int>
    {
        // Remaining bits to process.
        private uint remainingBits;

        // The last index read.
        private int currentBitIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitEnumerator"/> structure, with the provided value.
        /// </summary>
        /// <param name="bits">The active bits to enumerate.</param>
        public BitEnumerator(uint bits)
        {
            this.remainingBits = bits;
            // -1 means no bit read yet; Current has no meaning until MoveNext first returns true.
            this.currentBitIndex = -1;
        }

        public int Current => this.currentBitIndex;

        object IEnumerator.Current => this.currentBitIndex;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool MoveNext()
        {
            if (this.remainingBits == 0)
            {
                return false;
            }

            // Get the number of trailing zeroes so we can use the value as an index to the first non-zero bit
            var index = BitOperations.TrailingZeroCount(this.remainingBits);
            this.currentBitIndex = index;

            // Clear the bit
            this.remainingBits &= this.remainingBits - 1;

            return true;
        }

        public void Reset()
        {
            // The consumed bits are gone, so restarting needs a new enumerator from GetEnumerator.
            throw new NotSupportedException();
        }

        public void Dispose()
        {
        }
    }
}
