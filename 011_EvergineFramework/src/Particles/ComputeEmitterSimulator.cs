/*
 * Runs a particle emitter's simulation on the GPU with compute shaders. CreateResources allocates
 * two per-particle state buffers and a list of free particle slots, both sized by MaxParticles,
 * plus a small counters buffer and a CPU-readable staging copy of it. Each UpdateParticlesMethod
 * call pushes the current parameters into the ParticleCompute effect, then records the "Emit"
 * dispatch (only when there are new particles), a copy of the counters into staging, the
 * "Simulate" dispatch and one "Force" dispatch per active force, with barriers between them.
 * RefreshCounters later reads the dead-particle count back from staging. Shader directive changes
 * are gathered in a dictionary and only reach the effect on the next update.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Extensions;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Particles.Asset;
using Evergine.Framework.Particles.Components;
using Evergine.Framework.Particles.Forces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Particles
{
    /// <summary>
    /// Emitter simulator whose particle state lives only in GPU buffers, which is why
    /// ComputeResolved always reports true.
    /// </summary>
    public class ComputeEmitterSimulator : EmitterSimulator
    {
        /// <summary>
        /// Byte sizes used as buffer strides and multiplied by MaxParticles for buffer sizes; for
        /// example, 1000 particles gives a particle A buffer of StructSizeA * 1000 bytes.
        /// </summary>
        internal static readonly uint UintSize = (uint)Unsafe.SizeOf<uint>();
        internal static readonly uint StructSizeA = (uint)Unsafe.SizeOf<ParticleStateA>();
        internal static readonly uint StructSizeB = (uint)Unsafe.SizeOf<ParticleStateB>();

        /// <summary>
        /// Set whenever a directive changes or the effect is recreated; UpdateParticlesMethod
        /// clears it after it copies the directives to the effect.
        /// </summary>
        private bool computeDirectivesDirty;
        private Buffer particleBufferB, deadListBuffer, countersBuffer, stagingBuffer;
        private MappedResource mappedResource;
        private ParticleCompute particleComputeEffect;
        /// <summary>
        /// Keyed by directive group, so each group holds exactly one directive and a later call for
        /// the same group replaces the earlier one.
        /// </summary>
        private Dictionary<string, string> computeDirectives = new Dictionary<string, string>();
        private object particlesLock = new object();

        public ComputeEmitterSimulator(ParticlesComponent component, ParticlesEmitter emitter)
            : base(component, emitter)
        {
        }

        public override bool ComputeResolved => true;

        internal ParticleCompute ParticleCompute => this.particleComputeEffect;
        internal Buffer ParticleBufferA => this.particleBufferA;
        internal Buffer ParticleBufferB => this.particleBufferB;

        /// <summary>
        /// Only records the change; the effect's active directives are rebuilt on the next
        /// UpdateParticlesMethod call.
        /// </summary>
        internal void ModifyComputeDirective(string directiveGroup, string directive)
        {
            this.computeDirectives[directiveGroup] = directive;
            this.computeDirectivesDirty = true;
        }

        protected override void UpdateParticlesMethod(CommandBuffer commandBuffer, TimeSpan gameTime)
        {
            // Force compute tasks are rebuilt lazily, only when the base class has flagged the
            // forces as changed.
            if (this.forcesDirty)
            {
                this.RefreshComputeForces();
                this.forcesDirty = false;
            }

            // Get Compute Components           
            foreach (var pair in this.forceComputeDictionary)
            {
                // Every active force updates the matrices in its own compute task on every frame,
                // even when nothing else changed.
                pair.Key.RefreshComputeMatrices(pair.Value, commandBuffer, this, gameTime);
            }

            // Refresh directives
            if (this.computeDirectivesDirty)
            {
                // Only the directive values are sent to the effect; the group keys exist only to
                // keep one directive per group.
                this.particleComputeEffect.ActiveDirectivesNames = this.computeDirectives.Select(k => k.Value).ToArray();
                this.computeDirectivesDirty = false;
            }

            // Effect params
            this.particleComputeEffect.SizeOverLife = this.emitter.SizeOverLifeTexture;
            this.particleComputeEffect.ColorOverLife = this.emitter.ColorOverLifeTexture;

            // The last value sent is cached in lifeFactor, so the effect parameter is written only
            // when the component's value differs from it.
            if (this.particlesComponent.LifeFactor != this.lifeFactor)
            {
                this.lifeFactor = this.particlesComponent.LifeFactor;
                this.particleComputeEffect.ParticleSystemInfo_LifeFactor = this.lifeFactor;
            }

            if (this.particlesComponent.TimeFactor != this.timeFactor)
            {
                this.timeFactor = this.particlesComponent.TimeFactor;
                this.particleComputeEffect.ParticleSystemInfo_TimeFactor = this.timeFactor;
            }

            this.particleComputeEffect.Base_World = this.Component.Transform.WorldTransform;

            this.particleComputeEffect.Base_WorldInverse = this.Component.Transform.WorldInverseTransform;

            // The gameTime argument is written in seconds as the elapsed time, while the total
            // comes from the clock and not from gameTime.
            this.particleComputeEffect.Base_EllapsedTime = (float)gameTime.TotalSeconds;
            this.particleComputeEffect.Base_TotalTime = (float)this.clock.TotalTime.TotalSeconds;

            // Incremented on every update, so the shader sees a different frame count each frame.
            this.particleComputeEffect.Base_FrameCount++;
            this.particleComputeEffect.Base_NewParticles = this.newParticles;

            // Emit Particles
            if (this.newParticles > 0)
            {
                // Emission uses groups of 32 threads, rounded up; 70 new particles gives
                // ceil(2.19) = 3 groups (96 threads). The dispatch is skipped when nothing is
                // emitted.
                uint groups = (uint)Math.Ceiling(this.newParticles / 32.0f);
                this.particleComputeEffect.ComputeTask.Run(commandBuffer, groups, 1, 1, "Emit");
            }

            // Update AliveParticles and DeadParticles count
            commandBuffer.CopyBufferDataTo(this.countersBuffer, this.stagingBuffer, this.countersBuffer.Description.SizeInBytes, 0, 0);

            // Simulate Particles
            var groupCount = (uint)Math.Ceiling(this.maxParticles / 256.0f);
            // The counters copy was recorded just before this dispatch, so staging holds the
            // counters as they stood after Emit. Simulation covers every slot up to maxParticles
            // in groups of 256: 1000 particles gives ceil(3.91) = 4 groups.
            this.particleComputeEffect.ComputeTask.Run(commandBuffer, groupCount, 1, 1, "Simulate");
            // The barrier makes the force passes that follow see Simulate's writes to buffer A.
            commandBuffer.ResourceBarrierUnorderedAccessView(this.particleBufferA);

            // Force Applying
            foreach (var forcePair in this.forceComputeDictionary)
            {
                // Each force uses the same group count as Simulate and gets its own barrier, so
                // every force pass reads the output of the previous one.
                forcePair.Value.Run(commandBuffer, groupCount, 1, 1, "Force");
                commandBuffer.ResourceBarrierUnorderedAccessView(this.particleBufferA);
            }
        }

        protected override void RefreshParticles()
        {
            // The base refresh runs first; then the directives are marked dirty so that the new
            // effect created below receives the full directive set on the next update.
            base.RefreshParticles();

            this.computeDirectivesDirty = true;
            var effect = this.assets.Load<Effect>(DefaultResourcesIDs.ParticleComputeEffectID);
            this.RefreshEffect(effect);
        }

        private void RefreshEffect(Effect effect)
        {
            // A new ParticleCompute wraps the loaded effect each time. RefreshResources then runs
            // with this new instance already assigned.
            this.particleComputeEffect = new ParticleCompute(effect);
            this.RefreshResources();
        }

        protected override void Unitialize()
        {
            // After this, particleComputeEffect is null, so update and reset need RefreshParticles
            // to run again before they are called.
            this.particleComputeEffect.Dispose();
            this.particleComputeEffect = null;
        }

        protected override void ResetData(CommandBuffer commandBuffer)
        {
            // Reset covers every slot up to emitter.MaxParticles, in groups of 256 threads.
            uint groups = (uint)Math.Ceiling(this.emitter.MaxParticles / 256.0f);
            this.particleComputeEffect.ComputeTask.Run(commandBuffer, groups, 1, 1, "Reset");
        }

        protected override void CreateResources()
        {
            // Buffer A is both a shader resource and an unordered-access target. It is the same
            // buffer that the material reads for drawing (assigned at the end of this method), so
            // the compute passes and rendering share it.
            var particleBufferDescA = new BufferDescription()
            {
                Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess,
                Usage = ResourceUsage.Default,
                CpuAccess = ResourceCpuAccess.None,
                StructureByteStride = (int)StructSizeA,
                SizeInBytes = StructSizeA * emitter.MaxParticles
            };

            this.particleBufferA = graphicsContext.Factory.CreateBuffer(ref particleBufferDescA);

            var particleBufferDescB = new BufferDescription()
            {
                Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess,
                Usage = ResourceUsage.Default,
                CpuAccess = ResourceCpuAccess.None,
                StructureByteStride = (int)StructSizeB,
                SizeInBytes = StructSizeB * emitter.MaxParticles
            };

            this.particleBufferB = graphicsContext.Factory.CreateBuffer(ref particleBufferDescB);

            var deadListBufferDesc = new BufferDescription()
            {
                Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess,
                Usage = ResourceUsage.Default,
                CpuAccess = ResourceCpuAccess.None,
                StructureByteStride = (int)UintSize,
                SizeInBytes = UintSize * emitter.MaxParticles
            };

            // The loop writes index i into slot i, so every particle slot starts out free; with
            // four particles the list is {0, 1, 2, 3}.
            uint[] deadIndices = new uint[this.emitter.MaxParticles];
            for (uint i = 0; i < this.maxParticles; i++)
            {
                deadIndices[i] = i;
            }

            this.deadListBuffer = graphicsContext.Factory.CreateBuffer(deadIndices, ref deadListBufferDesc);

            int structCountersSize = Unsafe.SizeOf<EmitCounters>();

            BufferDescription countersBufferDesc = new BufferDescription()
            {
                Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess,
                Usage = ResourceUsage.Default,
                CpuAccess = ResourceCpuAccess.None,
                StructureByteStride = structCountersSize,
                SizeInBytes = (uint)structCountersSize,
            };

            // The dead count starts at MaxParticles, matching the fully populated dead list above.
            EmitCounters countersData = new EmitCounters() { deadParticles = this.emitter.MaxParticles };
            this.countersBuffer = graphicsContext.Factory.CreateBuffer(ref countersData, ref countersBufferDesc);

            // The staging buffer copies the counters description, so both have the same size for
            // CopyBufferDataTo. Its bind flags and stride are dropped and CPU read access is
            // added, so it can be mapped.
            var stagingCounterDesc = this.countersBuffer.Description;
            stagingCounterDesc.Flags = BufferFlags.None;
            stagingCounterDesc.CpuAccess = ResourceCpuAccess.Read;
            stagingCounterDesc.Usage = ResourceUsage.Staging;
            stagingCounterDesc.StructureByteStride = 0;
            this.stagingBuffer = graphicsContext.Factory.CreateBuffer(ref stagingCounterDesc);

            this.RefreshComputeMesh();

            // The material draws from the same buffer A that the compute passes write.
            this.Material.ParticleBuffer = this.particleBufferA;
        }

        protected override void RefreshProperties()
        {
            base.RefreshProperties();

            // Refresh compute properties
            this.particleComputeEffect.ParticleSystemInfo_LifeFactor = this.particlesComponent.LifeFactor;
            // These values are written unconditionally here, while UpdateParticlesMethod re-sends
            // life and time factors only when they change.
            this.particleComputeEffect.ParticleSystemInfo_TimeFactor = this.particlesComponent.TimeFactor;
            this.particleComputeEffect.ParticleSystemInfo_AngularSpeed = this.description.InitAngularSpeed;
            this.particleComputeEffect.ParticleSystemInfo_AngularSpeed2 = this.description.InitAngularSpeed2;
            this.particleComputeEffect.ParticleSystemInfo_InitAngle = this.description.InitAngle;
            this.particleComputeEffect.ParticleSystemInfo_InitAngle2 = this.description.InitAngle2;
            this.particleComputeEffect.ParticleSystemInfo_InitColor = this.initColorLineal;
            this.particleComputeEffect.ParticleSystemInfo_InitColor2 = this.initColorLineal2;
            this.particleComputeEffect.ParticleSystemInfo_InitLife = this.description.InitLife;
            this.particleComputeEffect.ParticleSystemInfo_InitLife2 = this.description.InitLife2;
            this.particleComputeEffect.ParticleSystemInfo_InitSize = this.description.InitSize;
            this.particleComputeEffect.ParticleSystemInfo_InitSize2 = this.description.InitSize2;
            this.particleComputeEffect.ParticleSystemInfo_InitSpeed = this.description.InitSpeed;
            this.particleComputeEffect.ParticleSystemInfo_InitSpeed2 = this.description.InitSpeed2;
            this.particleComputeEffect.ParticleSystemInfo_MaxParticles = this.description.MaxParticles;
            this.particleComputeEffect.ParticleSystemInfo_Gravity = this.description.Gravity;
            this.particleComputeEffect.ParticleSystemInfo_Drag = this.description.Drag;

            // Binds the buffers created in CreateResources, so those fields must already hold
            // buffers when this runs.
            this.particleComputeEffect.ParticleBufferA = this.particleBufferA;
            this.particleComputeEffect.ParticleBufferB = this.particleBufferB;
            this.particleComputeEffect.DeadList = this.deadListBuffer;
            this.particleComputeEffect.Counters = this.countersBuffer;
            this.particleComputeEffect.ParticleSystemInfo_NoiseStrength = this.description.NoiseStrength;
            this.particleComputeEffect.ParticleSystemInfo_NoiseVelocity = this.description.NoiseVelocity;
            this.particleComputeEffect.ParticleSystemInfo_InvNoiseSize = this.invNoiseSize;
            this.particleComputeEffect.ParticleSystemInfo_NoiseFrequency = this.description.NoiseFrequency;
            this.particleComputeEffect.ColorOverLife = this.emitter.ColorOverLifeTexture;
            this.particleComputeEffect.SizeOverLife = this.emitter.SizeOverLifeTexture;
            this.particleComputeEffect.AnimationSampler = this.assets.Load<SamplerState>(DefaultResourcesIDs.LinearClampSamplerID);
            this.particleComputeEffect.NoiseTexture = this.particlesManager.RandomTexture;
            this.particleComputeEffect.NoiseSampler = this.assets.Load<SamplerState>(DefaultResourcesIDs.LinearWrapSamplerID);

            // Each call replaces the directive for its group and marks the directives dirty; none
            // of them take effect until the next update.
            this.ModifyComputeDirective("RandomPrecission", this.description.RandomPrecission.ToDirective());
            this.ModifyComputeDirective("InitAngularSpeed", this.description.InitAngularSpeedMode.ToDirective("ANGULAR_SPEED"));
            this.ModifyComputeDirective("InitAngle", this.description.InitAngleMode.ToDirective("ANGLE"));
            this.ModifyComputeDirective("InitColor", this.description.InitColorMode.ToDirective("COLOR"));
            this.ModifyComputeDirective("InitLife", this.description.InitLifeMode.ToDirective("LIFE"));
            this.ModifyComputeDirective("InitSize", this.description.InitSizeMode.ToDirective("SIZE"));
            this.ModifyComputeDirective("InitSpeed", this.description.InitSpeedMode.ToDirective("SPEED"));
            // DRAG is chosen only when the emitter's drag is strictly above
            // DragForce.DragMinThreshold; a value equal to the threshold selects DRAG_OFF.
            this.ModifyComputeDirective("Drag", this.emitter.Drag > DragForce.DragMinThreshold ? "DRAG" : "DRAG_OFF");
            this.ModifyComputeDirective("ColorAnimated", this.description.ColorAnimated ? "COLOR_ANIMATED" : "COLOR_ANIMATED_OFF");
            this.ModifyComputeDirective("SizeAnimated", this.description.SizeAnimated ? "SIZE_ANIMATED" : "SIZE_ANIMATED_OFF");
            this.ModifyComputeDirective("NoiseEnabled", this.description.NoiseEnabled ? "NOISE" : "NOISE_OFF");
            this.ModifyComputeDirective("ForcesEnabled", this.description.ForcesEnabled ? "FORCES" : "FORCES_OFF");
            this.ModifyComputeDirective("Space", this.description.SimulationSpace.ToDirective());

            // The emitter's shape, when one is set, binds itself to this simulator; with no shape
            // nothing happens.
            this.emitter.ShapeEmitter?.BindShape(this);
        }

        private void RefreshComputeMesh()
        {
            // The mesh has no vertex buffers, only the manager's shared index buffer, and its
            // bounding box is set to null.
            var mesh = new Mesh(new VertexBuffer[0], this.particlesManager.SharedIndexBuffer, PrimitiveTopology.TriangleList);
            mesh.BoundingBox = null;

            this.Mesh = mesh;
        }

        private void RefreshComputeForces()
        {
            // With forces enabled, compute tasks are created only for forces missing from the
            // dictionary, and the parameters of every matching force are refreshed on each call.
            if (this.description.ForcesEnabled)
            {
                foreach (var force in this.particlesManager.Forces)
                {
                    // A force matches when its category shares at least one bit with the
                    // emitter's; 0b0101 & 0b0100 = 4, so that pair matches.
                    if ((force.ForceCategory & this.emitter.ForcesCategory) != 0)
                    {
                        ComputeTaskDecorator computeForce;
                        if (!this.forceComputeDictionary.TryGetValue(force, out computeForce))
                        {
                            computeForce = force.CreateComputeTask(this);
                            this.forceComputeDictionary.Add(force, computeForce);
                        }

                        force.RefreshComputeParams(computeForce, this);
                    }
                }
            }
            else
            {
                // With forces disabled, both the compute tasks and the force list are emptied, so
                // the update loop runs no Force passes.
                this.forceComputeDictionary.Clear();
                this.forcesList.Clear();
            }
        }

        protected override unsafe void RefreshCounters()
        {
            // The staging buffer is mapped for reading, and its raw bytes are read in place as an
            // EmitCounters value.
            this.mappedResource = graphicsContext.MapMemory(this.stagingBuffer, MapMode.Read);
            ref var counters = ref Unsafe.AsRef<EmitCounters>((void*)this.mappedResource.Data);
            // deadParticles is copied out before the unmap, because the mapped pointer must not be
            // read after UnmapMemory.
            this.deadParticles = counters.deadParticles;

            graphicsContext.UnmapMemory(this.stagingBuffer);
        }

        protected override void ClearResources()
        {
            // Null-conditional disposal lets this run even when a buffer was never created. The
            // fields are then nulled so a later CreateResources starts fresh.
            this.particleBufferA?.Dispose();
            this.particleBufferQuad?.Dispose();
            this.particleBufferB?.Dispose();
            this.deadListBuffer?.Dispose();
            this.countersBuffer?.Dispose();

            this.particleBufferA = null;
            this.particleBufferQuad = null;
            this.particleBufferB = null;
            this.deadListBuffer = null;
            this.countersBuffer = null;
        }
    }
}
