/*
 * Pushes particles along this entity's forward direction. The push is scaled by strength and step
 * time, and optionally by distance decay and range falloff. CPU particles are changed in
 * ApplyForce. For GPU particles, a WindCompute task gets its settings and directives from
 * RefreshComputeParams. It gets its position, direction, elapsed time and inverse emitter
 * transform from RefreshComputeMatrices.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Extensions;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Helpers;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Particles.Forces
{
    /// <summary>
    /// Simulates a wind gust or a current in a given direction
    /// </summary>
    public class WindForce : BaseForce
    {
        /// <summary>
        /// Directive slots, filled in RefreshComputeParams: range, decay and simulation space.
        /// </summary>
        private string[] directives = new string[3];

        /// <inheritdoc/>
        public override ForceTypes ForceType => ForceTypes.Wind;

        /// <inheritdoc/>
        public override ComputeTaskDecorator CreateComputeTask(ComputeEmitterSimulator particleSystem)
        {
            var windTask = new WindCompute(this.assets.Load<Effect>(DefaultResourcesIDs.WindComputeEffectID))
            {
                ParticleBuffer = particleSystem.ParticleBufferA
            };

            return windTask;
        }

        /// <inheritdoc/>
        public override void RefreshComputeMatrices(ComputeTaskDecorator computeTask, CommandBuffer commandBuffer, ComputeEmitterSimulator particleSystem, TimeSpan ellapsedTime)
        {
            if (computeTask is WindCompute computeWind)
            {
                Matrix4x4 worldInverseMatrix = particleSystem.Component.Transform.WorldInverseTransform;
                // In local space the position is fully transformed into the emitter's frame. The
                // direction goes through TransformNormal, so the emitter's translation does not
                // bend it.
                if (particleSystem.Info.SimulationSpace == SimulationSpaceMode.Local)
                {
                    computeWind.Matrices_Position = Vector3.Transform(this.Transform.Position, worldInverseMatrix);
                    computeWind.Matrices_Direction = Vector3.TransformNormal(this.Transform.Forward, worldInverseMatrix);
                }
                else
                {
                    computeWind.Matrices_Position = this.Transform.Position;
                    computeWind.Matrices_Direction = this.Transform.Forward;
                }

                computeWind.Matrices_EllapsedTime = (float)ellapsedTime.TotalSeconds;
                computeWind.Matrices_ParticlesWorldInverse = worldInverseMatrix;
            }
        }

        /// <inheritdoc/>
        public override void RefreshComputeParams(ComputeTaskDecorator computeTask, ComputeEmitterSimulator particleSystem)
        {
            if (computeTask is WindCompute computeWind)
            {
                computeWind.ParamsBuffer_Strength = this.Strength;
                computeWind.ParamsBuffer_Range = this.Range;
                computeWind.ParamsBuffer_MaxParticles = particleSystem.Info.MaxParticles;
                computeWind.ParamsBuffer_TimeFactor = particleSystem.Component.TimeFactor;

                this.directives[0] = this.RangeEnabled ? "RANGE" : "RANGE_OFF";
                this.directives[1] = this.DecayEnabled ? "DECAY" : "DECAY_OFF";
                this.directives[2] = particleSystem.Info.SimulationSpace.ToDirective();

                computeWind.ParticleBuffer = particleSystem.ParticleBufferA;
                computeWind.ActiveDirectivesNames = this.directives;
            }
        }

        /// <inheritdoc/>
        protected override void ApplyForce(int id, ref ParticleVertex p, ref ParticleStateB pB, float ellapsedTime)
        {
            // Check range
            Vector3 directionVector = this.Transform.Position - p.Position;
            float distance = directionVector.Length();
            // Particles beyond the range are skipped when range is enabled. With range disabled,
            // every particle is pushed.
            if (this.RangeEnabled && distance > this.Range)
            {
                return;
            }

            directionVector.Normalize();

            // Base push of 2 × strength × step time: strength 1 over 0.1 s gives 0.2.
            float attraction = 2 * this.Strength * ellapsedTime;

            // Decay
            if (this.DecayEnabled)
            {
                // Decay divides by distance: at 2 m the push of 0.2 becomes 0.1.
                attraction *= 1 / distance;
            }

            // Range
            if (this.RangeEnabled)
            {
                // Linear falloff to zero at the range edge: with range 10 and distance 8, only a
                // fifth remains.
                attraction *= (this.Range - distance) / this.Range;
            }

            // The push follows Forward rather than the line to the force position, so every
            // particle in range is pushed the same way and distance only changes how hard.
            p.Velocity += this.Transform.Forward * attraction;
        }
    }
}
