using Evergine.Framework.Particles.Enums;

namespace Evergine.Framework.Particles.Spawn
{
    /// <summary>
    /// Distance spawn description.
    /// </summary>
    public class SpawnDistanceDescription : SpawnDescription
    {
        /// <summary>
        /// Gets or sets emission duration (in seconds).
        /// </summary>
        public float Duration;

        /// <summary>
        /// Gets or sets number of spawned particles per meter.
        /// </summary>
        public float DistanceRate;

        /// <inheritdoc/>
        public override EmitterSpawn SpawnType => EmitterSpawn.Distance;
    }
}
