/*
 * Spawns particles in proportion to how far the emitter's entity moved since the last call,
 * optionally for a limited time. Each SpawnParticles call measures the distance from the stored
 * position, converts it into a whole particle count and carries the fraction forward. Reset clears
 * that carry and reloads the remaining time from Duration.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Framework.Extensions;
using Evergine.Mathematics;

namespace Evergine.Framework.Particles.Spawn
{
    public class DistanceSpawn :
        BaseSpawn<SpawnDistanceDescription>
    {
        /// <summary>
        /// Fraction of a particle owed from earlier calls; after each spawn it is in [0,1).
        /// </summary>
        private float distanceAccumulated;
        private Vector3 lastEmitterPosition;
        private float remainingTime;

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

        [RenderProperty(Tooltip = "The number of particles that will be emitted per distance unit in this frame.")]
        public float DistanceRate
        {
            get
            {
                return this.Description.DistanceRate;
            }

            set
            {
                this.Description.DistanceRate = value;
            }
        }

        public DistanceSpawn(SpawnDistanceDescription distanceDescription)
            : base(distanceDescription)
        {
        }

        /// <summary>
        /// When Duration is above 0 the countdown runs first, and the countdown is loaded only by
        /// Reset. Once it reaches 0 the emitter is told to stop and nothing spawns; the frame that
        /// crosses zero still spawns.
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

            if (this.DistanceRate > 0 )
            {
                // The call made while firstEmit is set only records the position, since there is
                // no earlier one to measure from.
                if (!this.firstEmit)
                {
                    Vector3 currentPosition = emitter.Component.Transform.Position;
                    Vector3.Distance(ref currentPosition, ref this.lastEmitterPosition, out float distance);

                    // Example: DistanceRate 2, a move of 1.3 and 0.5 carried give 3.1, so 3
                    // particles spawn and 0.1 is kept.
                    float distanceSpawn = this.DistanceRate * distance + this.distanceAccumulated;
                    uint integerSpawnNumber = (uint)(distanceSpawn);

                    this.distanceAccumulated = distanceSpawn - integerSpawnNumber;
                    currentSpawn += integerSpawnNumber;
                }
                else
                {
                    this.firstEmit = false;
                }


                // Stored only while DistanceRate is positive, so a rate switched on later measures
                // from the last stored position.
                this.lastEmitterPosition = emitter.Component.Transform.Position;
            }

            return currentSpawn;
        }

        public override void Reset()
        {
            base.Reset();

            this.distanceAccumulated = 0;
            this.remainingTime = this.Duration;
        }
    }
}
