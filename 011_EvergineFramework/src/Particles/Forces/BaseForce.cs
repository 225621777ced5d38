using Evergine.Common.Attributes;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Managers;
using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Helpers;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Particles.Forces
{
    /// <summary>
    /// Abstract class of particle forces.
    /// </summary>
    public abstract class BaseForce : Component
    {
        /// <summary>
        /// Category bits are copied into the force info as an unsigned integer so particles can be
        /// matched against this force by collision category.
        /// </summary>
        CollisionCategory3D forceCategory = CollisionCategory3D.Cat1;
        private float strength = 1;
        private bool decayEnabled = true;

        private bool rangeEnabled = true;
        private float range = 1;
        /// <summary>
        /// Kept in step with range by the Range setter so squared-distance checks avoid a square
        /// root; both start at 1 so a default force reaches one meter.
        /// </summary>
        private float rangeSqr = 1;

        /// <summary>
        /// The transform component of this force
        /// </summary>
        [BindComponent]
        public Transform3D Transform;

        /// <summary>
        /// The asset scene manager
        /// </summary>
        [BindSceneManager(false, true)]
        protected AssetSceneManager assets;

        /// <summary>
        /// The particle scene manager
        /// </summary>
        [BindSceneManager(false, false)]
        protected ParticlesManager particlesManager;

        /// <summary>
        /// Gets the force type
        /// </summary>
        public abstract ForceTypes ForceType { get; }

        /// <summary>
        /// Gets or sets the force strength.
        /// </summary>
        public float Strength
        {
            get
            {
                return this.strength;
            }

            set
            {
                this.strength = value;

                // Before attachment the particles manager may not be bound yet, so the change is
                // only pushed once the component is attached.
                if (this.IsAttached)
                {
                    this.particlesManager.RefreshForce(this);
                }
            }
        }

        /// <summary>
        /// The force collision category.
        /// </summary>
        public CollisionCategory3D ForceCategory
        {
            get
            {
                return this.forceCategory;
            }

            set
            {
                this.forceCategory = value;

                // Unlike the other setters this one refreshes only while activated, so a category
                // set on an attached but inactive force is picked up later through RefreshStruct.
                if (this.IsActivated)
                {
                    this.particlesManager.RefreshForce(this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether range is enabled.
        /// </summary>
        [RenderProperty(Tag = 1)]
        public bool RangeEnabled
        {
            get
            {
                return this.rangeEnabled;
            }

            set
            {
                this.rangeEnabled = value;
                if (this.IsAttached)
                {
                    this.particlesManager.RefreshForce(this);
                }
            }
        }

        /// <summary>
        /// The range of this force.
        /// </summary>
        [RenderProperty(AttachToTag = 1, AttachToValue = true, CustomPropertyName = "Range", Tooltip = "The range of this force in meters.")]
        public float Range
        {
            get
            {
                return this.range;
            }

            set
            {
                this.range = value;
                // Range and RangeSqr must change together; for a range of 3 the squared value is
                // 9.
                this.rangeSqr = value * value;
                if (this.IsAttached)
                {
                    this.particlesManager.RefreshForce(this);
                }
            }
        }

        public float RangeSqr
        {
            get
            {
                return this.rangeSqr;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the force intensity decreases over its range.
        /// </summary>
        public bool DecayEnabled
        {
            get
            {
                return this.decayEnabled;
            }

            set
            {
                this.decayEnabled = value;
                if (this.IsAttached)
                {
                    this.particlesManager.RefreshForce(this);
                }
            }
        }

        /// <summary>
        /// Executes when component has been attached and the owner is not available yet.
        /// </summary>
        protected override bool OnAttached()
        {
            // A manager found or created here is reused, so several forces in one scene share a
            // single ParticlesManager instead of each adding its own.
            if (this.particlesManager == null)
            {
                ParticlesManager particlesManager = this.Managers.FindManager<ParticlesManager>(false);
                if (particlesManager == null)
                {
                    // If manager does not exist, we will create a new one.
                    this.particlesManager = new ParticlesManager();
                    this.Managers.AddManager(this.particlesManager);
                }
                else
                {
                    this.particlesManager = particlesManager;
                }
            }

            return base.OnAttached();
        }

        /// <summary>
        /// Executes this method when the render components are active and all the attached entities are active too.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            // Registration happens on activation and removal on deactivation, so only active
            // forces are simulated.
            this.particlesManager.RegisterForce(this);
        }

        /// <summary>
        /// Executes when the render components or the parent entities are deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // The null-conditional call covers deactivation of a component whose manager was never
            // resolved.
            this.particlesManager?.UnregisterForce(this);
        }

        /// <summary>
        /// Refresh data.
        /// </summary>
        internal virtual void RefreshStruct(ref ForceInfo forceStruct)
        {
            forceStruct.Category = (uint)this.forceCategory;
            forceStruct.RangeEnabled = this.rangeEnabled ? 1 : 0;
            // Squared from range here rather than read from rangeSqr, so the struct is correct
            // even if the two fields drift apart.
            forceStruct.RangeSqr = this.range * this.range;
            forceStruct.ForceType = (uint)this.ForceType;
            forceStruct.Strength = this.strength;
            forceStruct.DecayEnabled = this.decayEnabled ? 1 : 0;
            forceStruct.Position = this.Transform.Position;
            forceStruct.Direction = this.Transform.Forward;
        }

        /// <summary>
        /// Update the particles of the cpu emitter simulator.
        /// </summary>
        /// <param name="emitter">The emitter simulator.</param>
        /// <param name="time">The time ellapsed.</param>
        public void UpdateParticles(CPUEmitterSimulator emitter, float time)
        {
            // Walks every slot up to MaxParticles; slots whose RemainingLerp is not positive are
            // skipped, so dead particles get no force.
            for (int i = 0; i < emitter.Info.MaxParticles; i++)
            {
                // Each particle owns four consecutive vertices, one per quad corner; particle 5
                // uses vertices 20 to 23.
                int j = i * 4;
                ref ParticleVertex particle = ref emitter.ParticleVertices[j];
                ref ParticleStateB particleB = ref emitter.ParticlesDataB[i];
                if (particleB.RemainingLerp > 0)
                {
                    this.ApplyForce(i, ref particle, ref particleB, time);
                    // Only the first vertex is simulated; the other three corners are overwritten
                    // with it so the quad stays consistent.
                    emitter.ParticleVertices[j + 1] = particle;
                    emitter.ParticleVertices[j + 2] = particle;
                    emitter.ParticleVertices[j + 3] = particle;
                }
            }
        }

        /// <summary>
        /// Creates the compute task for this force.
        /// </summary>
        /// <param name="particleSystem">The particle system.</param>
        public abstract ComputeTaskDecorator CreateComputeTask(ComputeEmitterSimulator particleSystem);

        /// <summary>
        /// Refreshes the compute matrices.
        /// </summary>
        /// <param name="computeTask">The compute task.</param>
        /// <param name="commandBuffer">The command buffer.</param>
        /// <param name="particleSystem">The particle system.</param>
        /// <param name="elapsedTime">The elapsed time.</param>
        public abstract void RefreshComputeMatrices(ComputeTaskDecorator computeTask, Common.Graphics.CommandBuffer commandBuffer, ComputeEmitterSimulator particleSystem, TimeSpan elapsedTime);

        /// <summary>
        /// Refreshes the compute parameters.
        /// </summary>
        /// <param name="computeTask">The compute task.</param>
        /// <param name="particleSystem">The particle system.</param>
        public abstract void RefreshComputeParams(ComputeTaskDecorator computeTask, ComputeEmitterSimulator particleSystem);

        /// <summary>
        /// Applies force to a cpu particle.
        /// </summary>
        /// <param name="id">Particle ID</param>
        /// <param name="p">Particle Vertex data</param>
        /// <param name="pB">Particle Extra data</param>
        /// <param name="elapsedTime">Elapsed time</param>
        protected abstract void ApplyForce(int id, ref ParticleVertex p, ref ParticleStateB pB, float elapsedTime);
    }
}
