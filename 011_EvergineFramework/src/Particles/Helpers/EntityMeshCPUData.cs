using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Random;
using Evergine.Mathematics;

namespace Evergine.Framework.Particles.Helpers
{
    /// <summary>
    /// Entity mesh data read on the CPU: positions are picked from the static vertices or
    /// triangles and moved to world space with their transform's current pose.
    /// </summary>
    public class EntityMeshCPUData : EntityMeshData
    {
        /// <summary>
        /// Gets or sets whether positions are vertices or points on triangles.
        /// </summary>
        public EntityEmitterType EntitySourceType { get; set; }

        /// <summary>
        /// Gets a world position of the mesh chosen by a seed, so the same seed gives the same
        /// point. The seed is advanced; the position is left as it is when the mesh is empty.
        /// </summary>
        /// <param name="random">The generator of the caller (its precision is not needed here).</param>
        /// <param name="seed">The seed.</param>
        /// <param name="position">The position.</param>
        public void GetPosition(LightRandom random, ref uint seed, ref Vector3 position)
        {
            int triangleCount = this.indices.Count / 3;
            if (this.EntitySourceType == EntityEmitterType.Triangle && triangleCount > 0)
            {
                int triangle = (int)(NextSeed(ref seed) % (uint)triangleCount) * 3;
                float u = (NextSeed(ref seed) & 0xFFFFFF) / (float)0x1000000;
                float v = (NextSeed(ref seed) & 0xFFFFFF) / (float)0x1000000;
                if (u + v > 1)
                {
                    u = 1 - u;
                    v = 1 - v;
                }

                var a = this.WorldPosition((int)this.indices[triangle]);
                var b = this.WorldPosition((int)this.indices[triangle + 1]);
                var c = this.WorldPosition((int)this.indices[triangle + 2]);
                position = a + ((b - a) * u) + ((c - a) * v);
            }
            else if (this.positions.Count > 0)
            {
                position = this.WorldPosition((int)(NextSeed(ref seed) % (uint)this.positions.Count));
            }
        }

        private Vector3 WorldPosition(int vertex)
        {
            return Vector3.Transform(this.positions[vertex], this.transforms[this.owners[vertex]].WorldTransform);
        }

        private static uint NextSeed(ref uint seed)
        {
            uint x = seed == 0 ? 0x9E3779B9u : seed;
            x ^= x << 13;
            x ^= x >> 17;
            x ^= x << 5;
            seed = x;
            return x;
        }
    }
}
