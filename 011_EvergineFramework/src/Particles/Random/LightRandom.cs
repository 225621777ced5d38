using Evergine.Framework.Particles.Enums;
using Evergine.Mathematics;
using System;
using System.Threading;

namespace Evergine.Framework.Particles.Random
{
    /// <summary>
    /// Small xorshift generator for particle emission. The precision sets how many random bits a
    /// float gets: 8 (low), 16 (medium) or 24 (high).
    /// </summary>
    public class LightRandom
    {
        private static int seedCounter = Environment.TickCount;

        private readonly int bits;
        private readonly float scale;
        private uint state;

        private LightRandom(int bits, uint seed)
        {
            this.bits = bits;
            this.scale = 1.0f / (1u << bits);
            this.state = seed == 0 ? 0x9E3779B9u : seed;
        }

        /// <summary>
        /// Creates a generator of the given precision with its own seed.
        /// </summary>
        /// <param name="precission">The precision.</param>
        /// <returns>The generator.</returns>
        public static LightRandom CreateRandom(RandomPrecissionEnum precission)
        {
            int bits = precission switch
            {
                RandomPrecissionEnum.Low => 8,
                RandomPrecissionEnum.High => 24,
                _ => 16,
            };

            return new LightRandom(bits, (uint)Interlocked.Add(ref seedCounter, unchecked((int)0x9E3779B9u)));
        }

        /// <summary>
        /// Gets the next random 32-bit value.
        /// </summary>
        public uint NextUInt()
        {
            uint x = this.state;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            this.state = x;
            return x;
        }

        /// <summary>
        /// Gets a random value in [0, 1).
        /// </summary>
        public float NextFloat()
        {
            return (this.NextUInt() >> (32 - this.bits)) * this.scale;
        }

        /// <summary>
        /// Gets a random point inside the unit circle of the XZ plane.
        /// </summary>
        public Vector3 InUnitCircle()
        {
            float radius = (float)Math.Sqrt(this.NextFloat());
            return this.OnUnitCircle() * radius;
        }

        /// <summary>
        /// Gets a random point on the unit circle of the XZ plane.
        /// </summary>
        public Vector3 OnUnitCircle()
        {
            float angle = this.NextFloat() * MathHelper.TwoPi;
            return new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle));
        }

        /// <summary>
        /// Gets a random point inside the unit sphere.
        /// </summary>
        public Vector3 InUnitSphere()
        {
            float radius = (float)Math.Pow(this.NextFloat(), 1.0 / 3.0);
            return this.OnUnitSphere() * radius;
        }

        /// <summary>
        /// Gets a random point on the unit sphere.
        /// </summary>
        public Vector3 OnUnitSphere()
        {
            float z = (this.NextFloat() * 2) - 1;
            float angle = this.NextFloat() * MathHelper.TwoPi;
            float r = (float)Math.Sqrt(Math.Max(0, 1 - (z * z)));
            return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
        }
    }
}
