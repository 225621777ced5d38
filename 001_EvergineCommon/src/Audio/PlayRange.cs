using System;
using System.Runtime.CompilerServices;
using Evergine.Mathematics;

namespace Evergine.Common.Audio
{
    /// <summary>
    /// Defines a range to be played. It is used when enqueueing audio buffers to play only a piece of the buffer.
    /// </summary>
    public struct PlayRange
    {
        /// <summary>
        /// Start time
        /// </summary>
        public TimeSpan Start;

        /// <summary>
        /// Length time
        /// </summary>
        public TimeSpan Length;

        /// <summary>
        /// Gets the end time.
        /// </summary>
        public TimeSpan End => Start + Length;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayRange"/> struct.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        public PlayRange(TimeSpan start, TimeSpan length)
        {
            Start = start;
            Length = length;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PlayRange))
            {
                return false;
            }

            var range = (PlayRange)obj;
            // End is derived, so equal Start and Length imply equal End.
            return Start.Equals(range.Start) && Length.Equals(range.Length);
        }

        public override int GetHashCode()
        {
            // The multiplier makes swapped Start and Length usually hash differently. The product
            // wraps silently in the default unchecked context.
            return (Start.GetHashCode() * -1521134295) + Length.GetHashCode();
        }

        /// <summary>
        /// Both operators box their operands through Equals(object).
        /// </summary>
        public static bool operator ==(PlayRange a, PlayRange b) => a.Equals(b);
        public static bool operator !=(PlayRange a, PlayRange b) => !a.Equals(b);
    }
}
