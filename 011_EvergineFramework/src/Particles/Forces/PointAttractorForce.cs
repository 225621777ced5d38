/*
 * Pulls particles toward this entity's position, with an optional cutout zone around it in which
 * particles are eased onto the point and slowed. CPU particles are handled per particle in
 * ApplyForce. For GPU particles, a PointAttractorCompute task gets its settings and directives
 * from RefreshComputeParams. It gets its position, elapsed time and inverse emitter transform from
 * RefreshComputeMatrices.
 */
using Evergine.Common.Attributes;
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
    /// Attracts particle to a point.
    /// </summary>
    public class PointAttractorForce : BaseForce
    {
        /// <summary>
        /// Directive slots, filled in RefreshComputeParams: range, decay, cutout and simulation
        /// space. The same array instance is reassigned to the task on every refresh.
        /// </summary>
        private string[] directives = new string[4];

        private bool cutoutEnabled;
        private float cutoutRange = 1;
        private float cutoutRangeSqr = 1;
        private float cutoutStrength = 1;

        /// <inheritdoc/>
        public override ForceTypes ForceType => ForceTypes.PointAttractor;

        /// <summary>
        /// Gets or sets the cutoutEnabled
        /// </summary>
        [RenderProperty(Tag = 2)]
        public bool CutoutEnabled
        {
            get
            {
                return this.cutoutEnabled;
            }

            set
            {
                this.cutoutEnabled = value;
                if (this.IsAttached)
                {
                    this.particlesManager.RefreshForce(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the cutout strength. How fast the particles will get close to the cutout range
        /// </summary>
        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float CutoutStrength
        {
            get
            {
                return this.cutoutStrength;
            }

            set
            {
                this.cutoutStrength = value;
                if (this.IsAttached)
                {
                    this.particlesManager.RefreshForce(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the cutout range. Inside cutout range, particles will tend to be ejected from the attractor position.
        /// </summary>
        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float CutoutRange
        {
            get
            {
                return this.cutoutRange;
            }

            set
            {
                this.cutoutRange = value;
                this.cutoutRangeSqr = value * value;
                if (this.IsAttached)
                {
                    this.particlesManager.RefreshForce(this);
                }
            }
        }

        /// <inheritdoc/>
        public override ComputeTaskDecorator CreateComputeTask(ComputeEmitterSimulator particleSystem)
        {
            var attractorTask = new PointAttractorCompute(this.assets.Load<Effect>(DefaultResourcesIDs.PointAttractorComputeEffectID))
            {
                ParticleBuffer = particleSystem.ParticleBufferA
            };

            return attractorTask;
        }

        /// <inheritdoc/>
        public override void RefreshComputeMatrices(ComputeTaskDecorator computeTask, CommandBuffer commandBuffer, ComputeEmitterSimulator emitterSimulator, TimeSpan ellapsedTime)
        {
            if (computeTask is PointAttractorCompute computeAttractor)
            {
                Matrix4x4 worldInverseMatrix = emitterSimulator.Component.Transform.WorldInverseTransform;
                // In local simulation space, the attractor position is moved into the emitter's
                // frame with the inverse world transform. In world space it is used unchanged.
                if (emitterSimulator.Info.SimulationSpace == SimulationSpaceMode.Local)
                {
                    computeAttractor.Matrices_Position = Vector3.Transform(this.Transform.Position, worldInverseMatrix);
                }
                else
                {
                    computeAttractor.Matrices_Position = this.Transform.Position;
                }

                computeAttractor.Matrices_EllapsedTime = (float)ellapsedTime.TotalSeconds;
                computeAttractor.Matrices_ParticlesWorldInverse = worldInverseMatrix;
            }
        }

        /// <inheritdoc/>
        public override void RefreshComputeParams(ComputeTaskDecorator computeTask, ComputeEmitterSimulator emitterSimulator)
        {
            if (computeTask is PointAttractorCompute computeAttractor)
            {
                computeAttractor.ParamsBuffer_Strength = this.Strength;
                computeAttractor.ParamsBuffer_Range = this.Range;
                computeAttractor.ParamsBuffer_MaxParticles = emitterSimulator.Info.MaxParticles;
                computeAttractor.ParamsBuffer_TimeFactor = emitterSimulator.Component.TimeFactor;
                computeAttractor.ParamsBuffer_CutoutRange = this.cutoutRange;
                computeAttractor.ParamsBuffer_CutoutStrength = this.cutoutStrength;

                // Each flag becomes an on or off directive name, so the task gets one of two
                // variants per feature.
                this.directives[0] = this.RangeEnabled ? "RANGE" : "RANGE_OFF";
                this.directives[1] = this.DecayEnabled ? "DECAY" : "DECAY_OFF";
                this.directives[2] = this.cutoutEnabled ? "CUTOUT" : "CUTOUT_OFF";
                this.directives[3] = emitterSimulator.Info.SimulationSpace.ToDirective();

                computeAttractor.ParticleBuffer = emitterSimulator.ParticleBufferA;
                computeAttractor.ActiveDirectivesNames = this.directives;
            }
        }

        /// <inheritdoc/>
        protected override void ApplyForce(int id, ref ParticleVertex p, ref ParticleStateB pB, float ellapsedTime)
        {
            // Check range
            Vector3 directionVector = this.Transform.Position - p.Position;
            float distance = directionVector.Length();
            // Particles beyond the range are skipped when range is enabled. A particle exactly at
            // the range edge passes, but its range factor below is zero.
            if (this.RangeEnabled && distance > this.Range)
            {
                return;
            }

            // Inside the cutout radius the particle is drawn onto the attractor point and slowed,
            // instead of being accelerated toward it.
            if (this.cutoutEnabled && distance < this.cutoutRange)
            {
                // When we are closer to cutout range then the target will be the position, if not, it will increment velocity
                float toRangeDistance = distance / this.cutoutRange;
                toRangeDistance *= toRangeDistance;
                toRangeDistance = 1 - toRangeDistance;

                // The weight shrinks with distance: at distance 0.5 and cutout range 1,
                // toRangeDistance is 1 - 0.25 = 0.75. With cutout strength 2 and a 0.1 s step,
                // lerpFactor is 1 - e^-0.15 ≈ 0.139. Velocity is then scaled by about 0.72, and
                // the particle covers 13.9% of the gap to the point.
                float lerpFactor = (float)(1 - Math.Exp(-this.cutoutStrength * toRangeDistance * ellapsedTime));
                p.Velocity *= MathHelper.Lerp(1, 0, 2 * lerpFactor);
                p.Position = Vector3.Lerp(p.Position, this.Transform.Position, lerpFactor);
            }
            else
            {
                // Velocity
                directionVector.Normalize();

                // Base pull of 2 × strength × step time, e.g. strength 3 over 0.05 s gives 0.3.
                float attraction = 2 * this.Strength * ellapsedTime;

                // Decay
                if (this.DecayEnabled)
                {
                    // Decay divides by distance: at 3 m the pull of 0.3 becomes 0.1.
                    attraction *= 1 / distance;
                }

                // Range
                if (this.RangeEnabled)
                {
                    // Linear falloff to zero at the edge of the range. With range 4 and distance
                    // 3, the pull keeps a quarter.
                    attraction *= (this.Range - distance) / this.Range;
                }

                // Velocity is increased along the unit direction toward the attractor; position is
                // not changed on this branch.
                p.Velocity += directionVector * attraction;
            }
        }
    }
}
