using System;

namespace Evergine.Framework.Particles.Spawn
{
    /// <summary>
    /// Emits a single "burst" of Particles. The burst occurs once when the Effect is Updated.
    /// </summary>
    public class BurstSpawn : BaseSpawn<SpawnBurstDescription>
    {
        /// <summary>
        /// Creates a new instance of <see cref="BurstSpawn"/>.
        /// </summary>
        /// <param name="description">Spawn description.</param>
        public BurstSpawn(SpawnBurstDescription description)
        : base(description)
        {
        }

        /// <inheritdoc/>
        public override uint SpawnParticles(TimeSpan ellapsedTime, EmitterSimulator emitter)
        {
            if (this.firstEmit)
            {
                this.firstEmit = false;
                // All particles are emitted on the first call, filling the emitter to MaxParticles
                // at once.
                return emitter.Info.MaxParticles;
            }
            else
            {
                // Every later call stops the emitter and returns zero, so a burst emits once until
                // Reset.
                emitter.StopEmitting();
                return 0;
            }
        }
    }
}
