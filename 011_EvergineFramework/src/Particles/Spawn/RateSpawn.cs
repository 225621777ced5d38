/*
 * Spawns a steady number of particles per second, optionally for a limited time. It turns elapsed
 * time into whole particle counts and keeps the fractional remainder for later calls. Reset clears
 * that remainder and reloads the countdown from Duration.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Framework.Extensions;

namespace Evergine.Framework.Particles.Spawn
{
    public class RateSpawn :
        BaseSpawn<SpawnRateDescription>
    {
        /// <summary>
        /// Fraction of a particle owed from earlier calls; after each spawn it is in [0,1).
        /// </summary>
        private double spawnAccumulated;
        private float remainingTime;

        [RenderProperty(Tooltip = "The number of particles per second that will be emitted.")]
        public float Rate
        {
            get
            {
                return this.Description.Rate;
            }

            set
            {
                this.Description.Rate = value;
            }
        }

        [RenderProperty(Tooltip = "The time in seconds that the particle will be emitting.")]
        public float Duration
        {
            get
            {
                return this.Description.Duration;
            }

            set
            {
                this.Description.Duration = value;
            }
        }

        public RateSpawn(SpawnRateDescription rateDescription)
            : base(rateDescription)
        {
        }

        /// <summary>
        /// A Duration of 0 or below emits without limit. Otherwise the countdown loaded by Reset
        /// stops the emitter once it is used up, and the frame that crosses zero still spawns.
        /// </summary>
        public override uint SpawnParticles(TimeSpan ellapsedTime, EmitterSimulator emitter)
        {
            if (this.Duration > 0)
            {
                if (this.remainingTime > 0)
                {
                    this.remainingTime -= (float)ellapsedTime.TotalSeconds;
                }
                else
                {
                    emitter?.StopEmitting();
                    return 0;
                }
            }

            uint currentSpawn = 0;

            if (this.Rate > 0)
            {
                // Example: Rate 30 over 0.05 s gives 1.5, so one particle spawns and 0.5 carries.
                // The next equal frame then gives 2.0 and spawns two.
                double spawnRate = ((double)this.Rate * ellapsedTime.TotalSeconds) + this.spawnAccumulated;

                // Integer part of spawnRate defines the number of particles to spawn
                currentSpawn = (uint)spawnRate;

                // Decimal part of spawnRate accumulates in different spawns
                this.spawnAccumulated = spawnRate - currentSpawn;
            }

            return currentSpawn;
        }

        /// <summary>
        /// Must run before emitting so that a positive Duration has time to count down.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            this.spawnAccumulated = 0;
            this.remainingTime = this.Duration;
        }
    }
}
