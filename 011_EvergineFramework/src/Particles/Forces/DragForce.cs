/*
 * Slows particles by scaling their velocity down each step, either on the CPU in ApplyForce or on
 * the GPU through a DragCompute task. CreateComputeTask builds the task once. RefreshComputeParams
 * fills its settings and shader directives from the force's properties, and RefreshComputeMatrices
 * updates the force position, elapsed time and inverse emitter transform.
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
    /// Simulates the drag of a fluid, slowing particles down as they move faster.
    /// </summary>
    public class DragForce : BaseForce
    {
        /// <summary>
        /// Minimum drag threshold.
        /// </summary>
        public const float DragMinThreshold = 0.00001f;

        /// <summary>
        /// Directive slots, filled in RefreshComputeParams: 0 is range, 1 is decay and 2 is
        /// simulation space. The same array instance is handed to the task on every refresh.
        /// </summary>
        private string[] directives = new string[3];

        /// <inheritdoc/>
        public override ForceTypes ForceType => ForceTypes.Drag;

        /// <inheritdoc/>
        public override ComputeTaskDecorator CreateComputeTask(ComputeEmitterSimulator particleSystem)
        {
            var dragTask = new DragCompute(this.assets.Load<Effect>(DefaultResourcesIDs.DragComputeEffectID))
            {
                ParticleBuffer = particleSystem.ParticleBufferA
            };

            return dragTask;
        }

        /// <inheritdoc/>
        public override void RefreshComputeMatrices(ComputeTaskDecorator computeTask, CommandBuffer commandBuffer, ComputeEmitterSimulator particleSystem, TimeSpan ellapsedTime)
        {
            if (computeTask is DragCompute computeDrag)
            {
                Matrix4x4 worldInverseMatrix = particleSystem.Component.Transform.WorldInverseTransform;
                // In local simulation space the particles live in the emitter's frame, so the
                // force position is moved into that frame with the emitter's inverse world
                // transform. In world space the position is used as is.
                if (particleSystem.Info.SimulationSpace == SimulationSpaceMode.Local)
                {
                    computeDrag.Matrices_Position = Vector3.Transform(this.Transform.Position, worldInverseMatrix);
                }
                else
                {
                    computeDrag.Matrices_Position = this.Transform.Position;
                }

                computeDrag.Matrices_EllapsedTime = (float)ellapsedTime.TotalSeconds;
                computeDrag.Matrices_ParticlesWorldInverse = worldInverseMatrix;
            }
        }

        /// <inheritdoc/>
        public override void RefreshComputeParams(ComputeTaskDecorator computeTask, ComputeEmitterSimulator particleSystem)
        {
            if (computeTask is DragCompute computeDrag)
            {
                computeDrag.ParamsBuffer_Strength = this.Strength;
                computeDrag.ParamsBuffer_Range = this.Range;
                computeDrag.ParamsBuffer_MaxParticles = particleSystem.Info.MaxParticles;
                computeDrag.ParamsBuffer_TimeFactor = particleSystem.Component.TimeFactor;

                this.directives[0] = this.RangeEnabled ? "RANGE" : "RANGE_OFF";
                this.directives[1] = this.DecayEnabled ? "DECAY" : "DECAY_OFF";
                this.directives[2] = particleSystem.Info.SimulationSpace.ToDirective();

                computeDrag.ParticleBuffer = particleSystem.ParticleBufferA;
                computeDrag.ActiveDirectivesNames = this.directives;
            }
        }

        /// <inheritdoc/>
        protected override void ApplyForce(int id, ref ParticleVertex p, ref ParticleStateB pB, float ellapsedTime)
        {
            // Check range
            Vector3 directionVector = this.Transform.Position - p.Position;
            float distance = directionVector.Length();
            // Particles beyond the range are left untouched. With range disabled, every particle
            // is dragged whatever its distance.
            if (this.RangeEnabled && distance > this.Range)
            {
                return;
            }

            directionVector.Normalize();

            // Drag grows linearly with strength and step time. For example, strength 1 over 0.016
            // s gives 0.032 before decay and range scaling. The final multiplier Lerp(1, 0, 1 -
            // e^-drag) works out to e^-drag, so a drag of 0.032 keeps about 96.9% of the velocity.
            float drag = 2 * this.Strength * ellapsedTime;

            // Decay
            if (this.DecayEnabled)
            {
                // Decay divides by distance: a particle 2 m away gets half the drag of one 1 m
                // away.
                drag *= 1 / distance;
            }

            // Range
            if (this.RangeEnabled)
            {
                // Linear falloff that reaches zero at the edge of the range. With range 10 and
                // distance 5, the drag halves.
                drag *= (this.Range - distance) / this.Range;
            }

            // Apply drag
            p.Velocity *= MathHelper.Lerp(1, 0, (float)(1 - Math.Exp(-drag)));
        }
    }
}
