using Evergine.Framework.Particles.Enums;

namespace Evergine.Framework.Particles.Spawn
{
    /// <summary>
    /// Spawn description.
    /// </summary>
    public class SpawnBurstDescription : SpawnDescription
    {
        /// <inheritdoc/>
        public override EmitterSpawn SpawnType => EmitterSpawn.Burst;
    }
}
