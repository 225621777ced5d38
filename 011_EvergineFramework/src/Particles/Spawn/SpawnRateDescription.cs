using Evergine.Framework.Particles.Enums;

namespace Evergine.Framework.Particles.Spawn
{
    /// <summary>
    /// Rate spawn description.
    /// </summary>
    public class SpawnRateDescription : SpawnDescription
    {
        /// <summary>
        /// Gets or sets emission duration (in seconds).
        /// </summary>
        public float Duration;

        /// <summary>
        /// Gets or sets number of spawned particles per second.
        /// </summary>
        public float Rate = 10;

        /// <inheritdoc/>
        public override EmitterSpawn SpawnType => EmitterSpawn.Rate;
    }
}
