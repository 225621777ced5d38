using Evergine.Framework.Particles.Enums;

namespace Evergine.Framework.Particles.Spawn
{
    /// <summary>
    /// Spawn description.
    /// </summary>
    public abstract class SpawnDescription
    {
        /// <summary>
        /// Gets particle emission type.
        /// </summary>
        public abstract EmitterSpawn SpawnType { get; }

        /// <summary>
        /// Creates an instance of SpawnDescription given its type.
        /// </summary>
        /// <param name="spawnType">Spawn Type.</param>
        /// <returns>SpawnDescription instance.</returns>
        public static SpawnDescription CreateFromType(EmitterSpawn spawnType)
        {
            switch (spawnType)
            {
                case EmitterSpawn.Rate: return new SpawnRateDescription();
                case EmitterSpawn.Distance: return new SpawnDistanceDescription();
                case EmitterSpawn.Burst: return new SpawnBurstDescription();
                // Unknown spawn types default to a rate description, which keeps
                // CreateFromDescription returning a usable rate spawn.
                default: return new SpawnRateDescription();
            }
        }
    }
}
