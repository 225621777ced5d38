using Evergine.Framework.Particles.Enums;
using System;

namespace Evergine.Framework.Particles.Spawn
{
    /// <summary>
    /// Spawn Description.
    /// </summary>
    public abstract class BaseSpawn
    {
        internal abstract SpawnDescription BaseDescription { get; }

        /// <summary>
        /// Whether the next spawn is the first emission.
        /// </summary>
        protected bool firstEmit = true;

        /// <summary>
        /// Creates a new instance of <see cref="BaseSpawn"/>.
        /// </summary>
        public BaseSpawn()
        {
            this.firstEmit = true;
        }

        /// <summary>
        /// Spawn particles.
        /// </summary>
        /// <param name="elapsedTime">Elapsed time since the last call.</param>
        /// <param name="emitter">Owner emitter.</param>
        /// <returns>Return number of particles to emit.</returns>
        public abstract uint SpawnParticles(TimeSpan elapsedTime, EmitterSimulator emitter);

        /// <summary>
        /// Reset current state.
        /// </summary>
        public virtual void Reset()
        {
            this.firstEmit = true;
        }

        /// <summary>
        /// Creates a new Spawn instance given its description.
        /// </summary>
        /// <param name="spawnDescription">Spawn description.</param>
        /// <returns>Spawn instance.</returns>
        public static BaseSpawn CreateFromDescription(SpawnDescription spawnDescription)
        {
            switch (spawnDescription.SpawnType)
            {
                // The cast yields null if the description's runtime type does not match its
                // SpawnType.
                case EmitterSpawn.Rate: return new RateSpawn(spawnDescription as SpawnRateDescription);
                case EmitterSpawn.Distance: return new DistanceSpawn(spawnDescription as SpawnDistanceDescription);
                case EmitterSpawn.Burst: return new BurstSpawn(spawnDescription as SpawnBurstDescription);
                // Unknown spawn types fall back to rate spawning; the cast then yields null unless
                // the description is a rate description.
                default: return new RateSpawn(spawnDescription as SpawnRateDescription);
            }
        }
    }

    /// <summary>
    /// Spawn description.
    /// </summary>
    /// <typeparam name="T">Generic description type.</typeparam>
    public abstract class BaseSpawn<T> : BaseSpawn
        where T : SpawnDescription
    {
        /// <summary>
        /// Gets the spawn description.
        /// </summary>
        public T Description { get; }

        internal override SpawnDescription BaseDescription => this.Description;

        /// <summary>
        /// Creates a new instance of <see cref="BaseSpawn"/>.
        /// </summary>
        /// <param name="description">Spawn description.</param>
        public BaseSpawn(T description)
        {
            this.Description = description;
            // Repeats the base constructor's initialization so the first call always counts as the
            // first emission.
            this.firstEmit = true;
        }
    }
}
