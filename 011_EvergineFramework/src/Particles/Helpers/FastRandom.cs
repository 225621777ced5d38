using System;

namespace Evergine.Framework.Particles.Helpers
{
    /// <summary>
    /// Fast xorshift128 generator for bulk noise values.
    /// </summary>
    public class FastRandom
    {
        private const double IntToDouble = 1.0 / (int.MaxValue + 1.0);

        private uint x;
        private uint y = 842502087;
        private uint z = 3579807591;
        private uint w = 273326509;

        /// <summary>
        /// Initializes a new instance of the <see cref="FastRandom"/> class seeded from the clock.
        /// </summary>
        public FastRandom()
        {
            this.x = (uint)Environment.TickCount;
        }

        /// <summary>
        /// Gets a random non-negative value.
        /// </summary>
        public int Next()
        {
            return (int)(this.NextUInt() & 0x7FFFFFFF);
        }

        /// <summary>
        /// Gets a random value in [0, 1).
        /// </summary>
        public double NextDouble()
        {
            return IntToDouble * this.Next();
        }

        private uint NextUInt()
        {
            uint t = this.x ^ (this.x << 11);
            this.x = this.y;
            this.y = this.z;
            this.z = this.w;
            this.w = this.w ^ (this.w >> 19) ^ t ^ (t >> 8);
            return this.w;
        }
    }
}
