/*
 * Pulls particles toward points sampled on the mesh surface of another entity. An optional cutout
 * zone near the sampled point eases particles onto it and slows them. The source entity comes from
 * SourceEntity or SourceEntityPath, and RefreshEntity wraps its mesh in either
 * EntityMeshComputeData or EntityMeshCPUData, depending on computeResolved. The CPU path samples a
 * position per particle in ApplyForce. The compute path binds the mesh buffers, counts and
 * directives into a PointAttractorCompute task. Most setters notify the particles manager through
 * RefreshForce when attached.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Extensions;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Helpers;
using Evergine.Framework.Particles.Random;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Particles.Forces
{
    /// <summary>
    /// Attracts particle to any entity mesh surface.
    /// </summary>
    public class EntityAttractorForce : BaseForce
    {
        /// <summary>
        /// Required graphics service, handed to EntityMeshComputeData when the GPU path is built.
        /// </summary>
        [BindService(true)]
        private GraphicsContext graphicsContext;

        /// <summary>
        /// Null until RefreshEntity finds a source entity. Its concrete type selects the path:
        /// ApplyForce works only with EntityMeshCPUData, and RefreshComputeParams works only with
        /// EntityMeshComputeData.
        /// </summary>
        private EntityMeshData entityData;

        /// <summary>
        /// Seven directive slots, filled in RefreshComputeParams in this order: mesh type,
        /// topology, random precision, range, decay, cutout and simulation space.
        /// </summary>
        private string[] directives = new string[7];

        private bool cutoutEnabled;
        private float cutoutRange = 1;
        private float cutoutRangeSqr = 1;
        private float cutoutStrength = 1;

        private bool useCompute = true;

        /// <summary>
        /// Random source for CPU mesh sampling. It is created on attach and recreated when the
        /// precision changes while compute is disabled.
        /// </summary>
        private LightRandom random;

        private EntityEmitterType sourceTopology;

        private RandomPrecissionEnum randomPrecission;

        private Entity sourceEntity;
        private string sourceEntityPath;
        /// <summary>
        /// True only when compute particles are requested and the particles manager has compute
        /// enabled. It is set on attach and when UseComputeParticles changes, and RefreshEntity
        /// reads it to choose the data type.
        /// </summary>
        private bool computeResolved;

        /// <inheritdoc/>
        public override ForceTypes ForceType => ForceTypes.EntityAttractor;

        /// <summary>
        /// Gets or sets the entity used as emitter shape.
        /// </summary>
        [IgnoreEvergine]
        public Entity SourceEntity
        {
            get
            {
                return this.sourceEntity;
            }

            set
            {
                this.sourceEntity = value;
                // Before Start the entity is only stored; Start builds the mesh data from it.
                if (this.IsStarted)
                {
                    this.RefreshEntity();
                }
            }
        }

        /// <summary>
        /// Gets or sets the path of the entity used as emitter shape.
        /// </summary>
        public string SourceEntityPath
        {
            get
            {
                return this.sourceEntityPath;
            }

            set
            {
                this.sourceEntityPath = value;
                if (this.IsStarted)
                {
                    // A null or empty path clears the entity. A null Owner also leaves the entity
                    // null.
                    if (!string.IsNullOrEmpty(value))
                    {
                        this.sourceEntity = this.Owner?.Find(this.sourceEntityPath);
                    }
                    else
                    {
                        this.sourceEntity = null;
                    }

                    this.RefreshEntity();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use gpu particles.
        /// </summary>
        public bool UseComputeParticles
        {
            get
            {
                return this.useCompute;
            }

            set
            {
                // Only an actual change does anything. When attached, the resolved flag is
                // recomputed first, because RefreshEntity reads it to choose between GPU and CPU
                // data.
                if (this.useCompute != value)
                {
                    this.useCompute = value;

                    if (this.IsAttached)
                    {
                        this.computeResolved = this.useCompute && this.particlesManager.IsComputeEnabled;
                        this.RefreshEntity();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether cutout is enabled. If it is, particles will tend to be ejected from the shape volume when are closer than cutout range.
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
        /// Gets or sets the cutout range. Inside cutout range, particles will tend to be ejected from the shape volume.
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

        /// <summary>
        /// Gets or sets the source topology of the emitter.
        /// </summary>
        public EntityEmitterType SourceTopology
        {
            get
            {
                return this.sourceTopology;
            }

            set
            {
                this.sourceTopology = value;
                if (this.IsAttached)
                {
                    // CPU data reads the topology when it samples, so it is updated in place.
                    // Compute data instead gets the topology as a directive on the next parameter
                    // refresh.
                    if (this.entityData is EntityMeshCPUData entityCpu)
                    {
                        entityCpu.EntitySourceType = value;
                    }
                    else
                    {
                        this.particlesManager.RefreshForce(this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the random precission.
        /// </summary>
        public RandomPrecissionEnum RandomPrecission
        {
            get
            {
                return this.randomPrecission;
            }

            set
            {
                this.randomPrecission = value;
                if (this.IsAttached)
                {
                    this.particlesManager.RefreshForce(this);

                    // The random generator serves only the CPU sampling path, so it is rebuilt
                    // only when the manager has compute disabled.
                    if (!this.particlesManager.IsComputeEnabled)
                    {
                        this.random = LightRandom.CreateRandom(value);
                    }
                }
            }
        }

        /// <summary>
        /// Executes when component has been attached and the owner is not available yet.
        /// </summary>
        protected override bool OnAttached()
        {
            // Base attach runs first because it finds or creates particlesManager, which the
            // IsComputeEnabled check below reads.
            bool attached = base.OnAttached();

            if (!string.IsNullOrEmpty(this.sourceEntityPath))
            {
                // A path set before attach is resolved here, relative to the owner.
                this.sourceEntity = this.Owner.Find(this.sourceEntityPath);
            }

            this.random = LightRandom.CreateRandom(this.randomPrecission);
            this.computeResolved = this.useCompute && this.particlesManager.IsComputeEnabled;

            return attached;
        }

        /// <summary>
        /// This method is executed before the first Update when the component is added to an active entity.
        /// That is, all the attached components are resolved.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            this.RefreshEntity();
        }

        /// <summary>
        /// Executes when component has been detached and the owner has been assigned to null.
        /// </summary>
        protected override void OnDetached()
        {
            base.OnDetached();

            // Releases the mesh data built for the source entity.
            this.ClearEntity();
        }

        private void RefreshEntity()
        {
            // The previous wrapper is released before a new one replaces it, so changing the
            // entity or path does not keep stale mesh data.
            this.ClearEntity();

            // With no source entity the force stays registered but has no mesh data. ApplyForce
            // then returns at once, and the compute parameters are not filled.
            if (this.sourceEntity == null)
            {
                this.particlesManager.RefreshForce(this);
                return;
            }

            if (this.computeResolved)
            {
                this.entityData = new EntityMeshComputeData(this.graphicsContext);
            }
            else
            {
                this.entityData = new EntityMeshCPUData()
                {
                    EntitySourceType = this.sourceTopology,
                };
            }

            // The mesh is loaded into the new wrapper before the manager is told about the change.
            this.entityData.RefreshEntity(this.sourceEntity);
            this.particlesManager.RefreshForce(this);
        }

        private void ClearEntity()
        {
            this.entityData?.ClearEntity();
            this.entityData = null;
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
        public override void RefreshComputeMatrices(ComputeTaskDecorator computeTask, CommandBuffer commandBuffer, ComputeEmitterSimulator particleSystem, TimeSpan ellapsedTime)
        {
            // Skipped while there is no mesh data, which leaves the task with its last values.
            if (computeTask is PointAttractorCompute computeAttractor &&
                this.entityData != null)
            {
                Matrix4x4 worldInverseMatrix = particleSystem.Component.Transform.WorldInverseTransform;
                if (particleSystem.Info.SimulationSpace == SimulationSpaceMode.Local)
                {
                    computeAttractor.Matrices_Position = Vector3.Transform(this.Transform.Position, worldInverseMatrix);
                    // In local space, both the attractor position and the skinning root joint are
                    // moved into the emitter's frame with its inverse world transform.
                    computeAttractor.Matrices_SKRootJoint = Matrix4x4.Multiply(this.entityData.RootJointTransform, worldInverseMatrix);
                }
                else
                {
                    computeAttractor.Matrices_Position = this.Transform.Position;
                    computeAttractor.Matrices_SKRootJoint = this.entityData.RootJointTransform;
                }

                computeAttractor.Matrices_EllapsedTime = (float)ellapsedTime.TotalSeconds;
                computeAttractor.Matrices_ParticlesWorldInverse = worldInverseMatrix;

                // Only compute mesh data gets this call; it records its per-frame updates into the
                // given command buffer.
                if (this.entityData is EntityMeshComputeData entityGpu)
                {
                    entityGpu.RefreshComputeParameters(commandBuffer);
                }
            }
        }

        /// <inheritdoc/>
        public override void RefreshComputeParams(ComputeTaskDecorator computeTask, ComputeEmitterSimulator particleSystem)
        {
            if (computeTask is PointAttractorCompute computeAttractor)
            {
                // Parameters are filled only for compute mesh data. With CPU data or none, the
                // task is left as it was.
                if (this.entityData is EntityMeshComputeData entityGpu)
                {
                    computeAttractor.ParamsBuffer_Strength = this.Strength;
                    computeAttractor.ParamsBuffer_Range = this.Range;
                    computeAttractor.ParamsBuffer_MaxParticles = particleSystem.Info.MaxParticles;
                    computeAttractor.ParamsBuffer_TimeFactor = particleSystem.Component.TimeFactor;
                    computeAttractor.ParamsBuffer_NumEntityIndices = this.entityData.NumIndices;
                    computeAttractor.ParamsBuffer_NumEntityVertices = this.entityData.NumVertices;

                    computeAttractor.EntityTransforms = entityGpu.TransformBuffer;
                    computeAttractor.EntityVertices = entityGpu.VertexBuffer;
                    computeAttractor.EntityIndices = entityGpu.IndicesBuffer;

                    computeAttractor.ParamsBuffer_CutoutRange = this.cutoutRange;
                    computeAttractor.ParamsBuffer_CutoutStrength = this.cutoutStrength;

                    // Skinned-mesh inputs taken from the compute data: the skinned vertex count,
                    // the root joint and the position buffer.
                    computeAttractor.ParamsBuffer_NumSKPositions = entityGpu.NumSkinnedVertices;
                    computeAttractor.Matrices_SKRootJoint = entityGpu.RootJointTransform;
                    computeAttractor.EntitySKPositions = entityGpu.SKPositionBuffer;

                    this.directives[0] = entityGpu.ToMeshTypeDirective();
                    this.directives[1] = this.sourceTopology.ToDirective();
                    this.directives[2] = this.randomPrecission.ToDirective();
                    this.directives[3] = this.RangeEnabled ? "RANGE" : "RANGE_OFF";
                    this.directives[4] = this.DecayEnabled ? "DECAY" : "DECAY_OFF";
                    this.directives[5] = this.cutoutEnabled ? "CUTOUT" : "CUTOUT_OFF";
                    this.directives[6] = particleSystem.Info.SimulationSpace.ToDirective();

                    computeAttractor.ParticleBuffer = particleSystem.ParticleBufferA;
                    computeAttractor.ParticleBufferB = particleSystem.ParticleBufferB;
                    computeAttractor.ActiveDirectivesNames = this.directives;
                }
            }
        }

        /// <inheritdoc/>
        protected override void ApplyForce(int id, ref ParticleVertex p, ref ParticleStateB pB, float ellapsedTime)
        {
            // Only CPU mesh data can be sampled here. With compute data or none, CPU particles are
            // left unchanged.
            if (!(this.entityData is EntityMeshCPUData entityCpu))
            {
                return;
            }

            // Get Mesh Vertex Position
            Vector3 meshVertexPosition = Vector3.Zero;
            // The seed is copied, so the sampler advances a local value and the seed stored on the
            // particle stays the same.
            uint seed = pB.Seed;
            entityCpu.GetPosition(this.random, ref seed, ref meshVertexPosition);

            // Check range
            Vector3 directionVector = meshVertexPosition - p.Position;
            float distance = directionVector.Length();
            // Particles farther than the range from their sampled point are skipped when range is
            // enabled.
            if (this.RangeEnabled && distance > this.Range)
            {
                return;
            }

            // Inside the cutout zone the particle eases toward the sampled point instead of being
            // accelerated.
            if (this.cutoutEnabled && distance < this.cutoutRange)
            {
                // When we are closer to cutout range then the target will be the position, if not, it will increment velocity
                float toRangeDistance = distance / this.cutoutRange;
                toRangeDistance *= toRangeDistance;
                toRangeDistance = 1 - toRangeDistance;

                // Closeness weights the easing. Distance 0.5 with cutout range 1 gives 1 - 0.25 =
                // 0.75; with cutout strength 1 and a 0.1 s step, lerpFactor is 1 - e^-0.075 ≈
                // 0.072. Velocity is then scaled by about 0.855, and the particle moves 7.2% of
                // the way to the point.
                float lerpFactor = (float)(1 - Math.Exp(-this.cutoutStrength * toRangeDistance * ellapsedTime));
                p.Velocity *= MathHelper.Lerp(1, 0, 2 * lerpFactor);
                p.Position = Vector3.Lerp(p.Position, meshVertexPosition, lerpFactor);
            }
            else
            {
                directionVector.Normalize();

                // Base pull of 2 × strength × step time, e.g. strength 1 over 0.1 s gives 0.2.
                // Decay divides this by distance, and range scales it by (range - distance) /
                // range.
                float attraction = 2 * this.Strength * ellapsedTime;

                // Decay
                if (this.DecayEnabled)
                {
                    attraction *= 1 / distance;
                }

                // Range
                if (this.RangeEnabled)
                {
                    attraction *= (this.Range - distance) / this.Range;
                }

                // Outside the cutout zone only velocity changes, pointing toward the sampled
                // surface point.
                p.Velocity += directionVector * attraction;
            }
        }
    }
}
