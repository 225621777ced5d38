/*
 * Simulates one emitter's particles on the CPU and copies the result into a dynamic vertex buffer
 * each frame. The base class calls UpdateParticlesMethod, which rebuilds the force list when it is
 * flagged, advances every particle slot in SimulateParticles, lets each matched force adjust the
 * particles, and then uploads particleVertices. Each particle owns four consecutive ParticleVertex
 * entries (one quad) and one ParticleStateB. Only the first vertex of each quad is simulated; it
 * is then copied to the other three. Free slots are refilled through EmitParticle while the base
 * class's newParticles budget lasts, and deadParticles counts the free slots. CreateResources must
 * run before any simulation, because it allocates both arrays and builds the mesh.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Particles.Asset;
using Evergine.Framework.Particles.Enums;
using Evergine.Framework.Particles.Forces;
using Evergine.Framework.Particles.Random;
using Evergine.Framework.Managers;
using Evergine.Framework.Particles.Components;
using Evergine.Framework.Particles.Helpers;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Particles
{
    public class CPUEmitterSimulator : EmitterSimulator
    {
        /// <summary>
        /// Holds four entries per particle. Entry i*4 is the simulated vertex and entries i*4+1 to
        /// i*4+3 are copies of it; the separate quad buffer gives each of the four its own corner
        /// UV.
        /// </summary>
        private ParticleVertex[] particleVertices;

        /// <summary>
        /// Per-particle state that is not uploaded: remaining life fraction, lifetime, angular
        /// speed, initial size and color, and seed. It is indexed by particle, not by vertex.
        /// </summary>
        private ParticleStateB[] particlesDataB;
        
        /// <summary>
        /// Gets the array of resolved particles.
        /// </summary>
        /// <value>The resolved.</value>
        internal ParticleVertex[] ParticleVertices => this.particleVertices;

        /// <summary>
        /// Gets the array of physic info of particles.
        /// </summary>
        /// <value>The physic.</value>
        internal ParticleStateB[] ParticlesDataB => this.particlesDataB;

        /// <summary>
        /// Created in RefreshParticles from the description's precision setting, and used for every
        /// random initial value drawn in EmitParticle.
        /// </summary>
        internal LightRandom Random;
        /// <summary>
        /// Guards the deadParticles increment and the newParticles read in SimulateParticles.
        /// </summary>
        private object particlesLock = new object();

        /// <summary>
        /// False because particles are resolved on the CPU, so BaseCreateResources picks the
        /// SBUFFER_OFF material directive.
        /// </summary>
        public override bool ComputeResolved => false;

        public CPUEmitterSimulator(ParticlesComponent component, ParticlesEmitter emitter)
            : base(component, emitter)
        {
        }

        protected override void UpdateParticlesMethod(CommandBuffer commandBuffer, TimeSpan gameTime)
        {
            // Force events only set forcesDirty, so the list is rebuilt here, once, before it is
            // used in this frame.
            if (this.forcesDirty)
            {
                this.RefreshForces();
                this.forcesDirty = false;
            }

            // Simulation time is scaled by the component's TimeFactor. For example, a 0.016 s
            // frame with TimeFactor 0.5 advances the particles by 0.008 s.
            var ellapsedTime = (float)(gameTime.TotalSeconds * this.particlesComponent.TimeFactor);
            this.SimulateParticles(ellapsedTime);

            foreach (var force in this.forcesList)
            {
                // Forces run after the built-in integration, so their changes land in the vertices
                // uploaded below. They receive the frame time without the TimeFactor scaling.
                force.UpdateParticles(this, (float)gameTime.TotalSeconds);
            }

            // Update vertex buffer
            commandBuffer.UpdateBufferData(this.particleBufferA, this.particleVertices);
        }

        private void PrintRemainStatus()
        {
            for (int i = 0; i < this.maxParticles; ++i)
            {
                var particleInfo = this.particlesDataB[i];
            }
        }

        private void PrintDeadTime()
        {
            for (int i = 0; i < this.maxParticles; ++i)
            {
                var particleInfo = this.particlesDataB[i];
            }
        }

        /// <summary>
        /// Returns a vector from the manager's 3D RandomMatrix. The sample point is scrolled over
        /// time by NoiseVelocity and scaled by invNoiseSize, then each coordinate is reduced to its
        /// fractional part and turned into a cell index.
        /// </summary>
        private Vector3 Noise3f(Vector3 p)
        {
            var position = (p + (this.emitter.NoiseVelocity * (float)this.clock.TotalTime.TotalSeconds)) * this.invNoiseSize;

            position.X = (float)(position.X - Math.Truncate(position.X));
            position.Y = (float)(position.Y - Math.Truncate(position.Y));
            position.Z = (float)(position.Z - Math.Truncate(position.Z));

            position.X = position.X >= 0 ? position.X : 1.0f - position.X;
            position.Y = position.Y >= 0 ? position.Y : 1.0f - position.Y;
            position.Z = position.Z >= 0 ? position.Z : 1.0f - position.Z;

            // The cell index is the scaled fraction modulo NoiseSize, which keeps it inside the
            // table. With NoiseSize 16, 0.75 gives 12, and a value of 1.25 gives 20 % 16 = 4.
            var x = ((int)(position.X * this.particlesManager.NoiseSize)) % this.particlesManager.NoiseSize;
            var y = ((int)(position.Y * this.particlesManager.NoiseSize)) % this.particlesManager.NoiseSize;
            var z = ((int)(position.Z * this.particlesManager.NoiseSize)) % this.particlesManager.NoiseSize;

            return this.particlesManager.RandomMatrix[x, y, z];
        }

        /// <summary>
        /// Fractal brownian motion
        /// </summary>
        private Vector3 FBm3f(Vector3 p, int octaves, float lacunarity, float gain)
        {
            // Sums octaves of Noise3f: each octave samples at a frequency multiplied by lacunarity
            // and is weighted by an amplitude multiplied by gain. With the call in
            // SimulateParticles (4, 2, 0.5), the frequencies are 1, 2, 4, 8 and the weights 0.5,
            // 0.25, 0.125, 0.0625, for a total weight of 0.9375.
            var frequency = 1f;
            var amplitude = 0.5f;
            var sum = Vector3.Zero;
            for (var i = 0; i < octaves; i++)
            {
                sum += this.Noise3f(p * frequency) * amplitude;
                frequency *= lacunarity;
                amplitude *= gain;
            }

            return sum;
        }

        /// <summary>
        /// Walks every slot. A live slot (RemainingLerp &gt; 0) ages and integrates; an expired or
        /// empty slot is refilled while the newParticles budget remains.
        /// </summary>
        private void SimulateParticles(float ellapsed)
        {
            // Read once per frame and passed to EmitParticle for world-space emission.
            var worldTransform = this.Component.Transform.WorldTransform;

            for (int i = 0; i < this.maxParticles; ++i)
            {
                // j is the first vertex of this particle's quad. It is edited in place through the
                // ref and copied to j+1..j+3 at the end of the loop.
                var j = i * 4;
                ref ParticleVertex quad1 = ref this.particleVertices[j];
                ref ParticleStateB physicInfo = ref this.particlesDataB[i];

                bool needEmit;
                if (physicInfo.RemainingLerp > 0)
                {
                    // RemainingLerp falls from 1 toward 0 as a fraction of the lifetime. With
                    // DeadTime 2 s, LifeFactor 1 and a 0.1 s step, it drops by 0.05; a larger
                    // LifeFactor shortens the life.
                    physicInfo.RemainingLerp -= ellapsed * this.particlesComponent.LifeFactor / physicInfo.DeadTime;
                    // The upper bound also retires a slot whose value rose above 1. That happens
                    // when the subtracted term is negative, for example with a negative DeadTime
                    // or LifeFactor.
                    if (physicInfo.RemainingLerp <= 0 || physicInfo.RemainingLerp > 1.0f)
                    {
                        // The copy at the end of the loop spreads this zero size to all four
                        // vertices of the quad.
                        quad1.Size = 0; // Reset all sizes to 0 to don't show particles and kill them
                        lock (this.particlesLock)
                        {
                            ++this.deadParticles;
                        }
                            
                        physicInfo.RemainingLerp = 0;
                        // The slot becomes free immediately, so it can be refilled in this same
                        // frame.
                        needEmit = true;
                    }
                    else
                    {
                        needEmit = false;
                        quad1.Angle += physicInfo.AngularSpeed * ellapsed;
                        // Explicit Euler step: the position moves with the velocity from before
                        // this step's gravity, noise and drag.
                        quad1.Position += quad1.Velocity * ellapsed;
                        // Gravity acts along -Y in the simulation space.
                        quad1.Velocity.Y -= this.emitter.Gravity * ellapsed;

                        if (this.emitter.NoiseEnabled)
                        {
                            var position = quad1.Position * this.emitter.NoiseFrequency;
                            // Noise is sampled at position times NoiseFrequency and added to the
                            // velocity, so it steers the particle rather than moving it directly.
                            var curl = this.FBm3f(position, 4, 2, 0.5f) * this.emitter.NoiseStrength;                            
                            quad1.Velocity += curl;
                        }

                        var index = 0;
                        if (this.emitter.ColorAnimated || this.description.SizeAnimated)
                        {
                            // Maps the elapsed share of life onto the curve arrays. For example,
                            // RemainingLerp 0.75 gives (0.25 * 255) = index 63 of 256.
                            index = (int)((1.0f - physicInfo.RemainingLerp) * (CurveArraySize - 1));
                        }

                        if (this.description.ColorAnimated)
                        {
                            // The initial color is multiplied component-wise by the curve sample
                            // for this point in the particle's life.
                            quad1.Tint = physicInfo.InitColor * this.emitter.ColorCurveArray[index];
                        }

                        if (this.description.SizeAnimated)
                        {
                            quad1.Size = physicInfo.InitSize * this.emitter.SizeCurveArray[index];
                        }

                        // apply drag
                        if (this.description.Drag > float.Epsilon)
                        {
                            // Lerp(1, 0, 1 - e^(-Drag*dt)) equals e^(-Drag*dt), an exponential
                            // decay. For example, Drag 2 and dt 0.1 give a factor of about 0.819.
                            var dragv = MathHelper.Lerp(1f, 0f, 1.0f - (float)Math.Pow(Math.E, -this.description.Drag * ellapsed));
                            quad1.Velocity *= dragv;
                        }
                    }
                }
                else
                {
                    // A slot already at 0 is free and can be filled.
                    needEmit = true;
                }

                // Emit new particle
                if (needEmit)
                {
                    var emitNewParticle = false;
                    lock (this.particlesLock)
                    {
                        // The base class caps newParticles at deadParticles. Each emission lowers
                        // both by one, so neither goes below zero; once the budget is used up, the
                        // remaining free slots stay empty this frame.
                        emitNewParticle = this.newParticles != 0;
                    }

                    if (emitNewParticle)
                    {
                        this.EmitParticle(ref quad1, ref physicInfo, ref worldTransform, ellapsed);
                        --this.newParticles;
                        --this.deadParticles;
                    }
                }

                // All four vertices share one state; only the quad buffer's UVs tell the corners
                // apart.
                this.particleVertices[j + 1] = quad1;
                this.particleVertices[j + 2] = quad1;
                this.particleVertices[j + 3] = quad1;
            }
        }

        /// <summary>
        /// Draws the starting values for each property according to its mode. A mode that is not
        /// handled leaves whatever value the slot held before.
        /// </summary>
        private void EmitParticle(ref ParticleVertex pA, ref ParticleStateB pB, ref Matrix4x4 worldTransform, float ellapsed)
        {
            switch (this.description.InitLifeMode)
            {
                case ParameterMode.Constant:
                    pB.DeadTime = this.description.InitLife;
                    break;
                case ParameterMode.RandomBetweenTwoConstants:
                    pB.DeadTime = MathHelper.Lerp(this.description.InitLife, this.description.InitLife2, this.Random.NextFloat());
                    break;
                default:
                    break;
            }

            // A random offset inside the frame spreads out the birth times of particles emitted
            // together. For example, with DeadTime 2 and initialTime 0.01, RemainingLerp becomes
            // 0.995, and the position is advanced by velocity * initialTime further down. The
            // 0.001 floor keeps the slot counted as live.
            var initialTime = (this.Random.NextFloat() * ellapsed);
            pB.RemainingLerp = Math.Max(0.001f, (pB.DeadTime - initialTime) / pB.DeadTime);
            switch (this.description.InitAngularSpeedMode)
            {
                case ParameterMode.Constant:
                    pB.AngularSpeed = this.description.InitAngularSpeed;
                    break;
                case ParameterMode.RandomBetweenTwoConstants:
                    pB.AngularSpeed = MathHelper.Lerp(this.description.InitAngularSpeed, this.emitter.InitAngularSpeed2, this.Random.NextFloat());
                    break;
                default:
                    break;
            }

            float speed = 0.0f;
            switch (description.InitSpeedMode)
            {
                case ParameterMode.Constant:
                    speed = this.description.InitSpeed;
                    break;
                case ParameterMode.RandomBetweenTwoConstants:
                    speed = MathHelper.Lerp(this.description.InitSpeed, this.description.InitSpeed2, this.Random.NextFloat());
                    break;
                default:
                    break;
            }            

            switch (this.description.InitSizeMode)
            {
                case ParameterMode.Constant:
                    pB.InitSize = this.description.InitSize;
                    break;
                case ParameterMode.RandomBetweenTwoConstants:
                    pB.InitSize = MathHelper.Lerp(this.description.InitSize, this.description.InitSize2, this.Random.NextFloat());
                    break;
                default:
                    break;
            }

            switch (this.description.InitColorMode)
            {
                case ParameterMode.Constant:
                    pB.InitColor = this.initColorLineal;
                    break;
                case ParameterMode.RandomBetweenTwoConstants:
                    var colorFactor = this.Random.NextFloat();                    
                    Vector4.Lerp(ref this.initColorLineal, ref this.initColorLineal2, colorFactor, out pB.InitColor);
                    break;
                default:
                    break;
            }

            switch (this.description.InitAngleMode)
            {
                case ParameterMode.Constant:
                    pA.Angle = this.description.InitAngle;
                    break;
                case ParameterMode.RandomBetweenTwoConstants:
                    pA.Angle = MathHelper.Lerp(this.description.InitAngle, this.description.InitAngle2, this.Random.NextFloat());
                    break;
                default:
                    break;
            }

            // The seed is passed by ref to the shape emitter below, which can advance it.
            pB.Seed = this.Random.NextUInt();

            Vector3 particleLocalDir;
            Vector3 velocityOffsetDir;
            if (this.emitter.ShapeEmitter != null)
            {
                // The shape emitter writes the local position and direction. Without a shape,
                // particles start at the origin and move along +Y.
                this.emitter.ShapeEmitter.BaseEmitCPU(this, ref pB.Seed, ref pA.Position, out particleLocalDir);
                velocityOffsetDir = this.emitter.ShapeEmitter.VelocityOffset;
            }
            else
            {
                pA.Position = Vector3.Zero;
                particleLocalDir = Vector3.UnitY;
                velocityOffsetDir = Vector3.Zero;
            }
            
            // The velocity is the speed along the shape direction plus the shape's constant
            // velocity offset.
            pA.Velocity = (speed * particleLocalDir) + velocityOffsetDir;            
            pA.Position += pA.Velocity * initialTime;

            // In world space, position and velocity are transformed once at birth and then
            // simulated in world coordinates. TransformNormal applies no translation to the
            // velocity.
            if (this.description.SimulationSpace == SimulationSpaceMode.World)
            {
                Vector3.Transform(ref pA.Position, ref worldTransform, out pA.Position);
                Vector3.TransformNormal(ref pA.Velocity, ref worldTransform, out pA.Velocity);
            }

            // The starting tint and size use curve index 0, so they match what the first simulated
            // frame computes.
            pA.Tint = this.description.ColorAnimated ? pB.InitColor * this.emitter.ColorCurveArray[0] : pB.InitColor;            
            pA.Size = this.description.SizeAnimated ? pB.InitSize * this.emitter.SizeCurveArray[0] : pB.InitSize;
        }
        
        /// <summary>
        /// The base call marks forces dirty. A new random generator is made, all slots are counted
        /// free, and RefreshResources recomputes maxParticles and rebuilds the arrays and buffers.
        /// </summary>
        protected override void RefreshParticles()
        {            
            base.RefreshParticles();
            this.Random = LightRandom.CreateRandom(this.description.RandomPrecission);
            this.deadParticles = this.maxParticles;
            this.RefreshResources();
        }

        private void OnForceChanged(object sender, BaseForce e)
        {
            this.forcesDirty = true;
        }

        /// <summary>
        /// Called through BaseResetData, which has already set deadParticles to maxParticles. It
        /// zeroes RemainingLerp so every slot is free, and zeroes sizes so no quad draws. Nothing
        /// is uploaded here; the arrays reach the GPU at the next upload in UpdateParticlesMethod.
        /// </summary>
        protected override void ResetData(CommandBuffer commandBuffer)
        {
            for (uint i = 0; i < this.maxParticles; ++i)
            {
                this.particlesDataB[i].RemainingLerp = 0;
            }

            for (int i = 0; i < this.particleVertices.Length; i++)
            {
                this.particleVertices[i].Size = 0f;
            }
        }

        protected override void CreateResources()
        {
            // Four vertices per particle, one for each quad corner.
            this.particleVertices = new ParticleVertex[this.maxParticles * 4];

            this.particlesDataB = new ParticleStateB[this.maxParticles];
            
            // Every slot starts free; SimulateParticles fills them as newParticles allows.
            this.deadParticles = this.maxParticles;

            // Create vertex buffer
            var particleBufferDescription = new BufferDescription()
            {
                Flags = BufferFlags.VertexBuffer | BufferFlags.ShaderResource,
                Usage = ResourceUsage.Dynamic,
                CpuAccess = ResourceCpuAccess.Write,
                StructureByteStride = 0,
                SizeInBytes = StructSizeVertex * 4 * this.emitter.MaxParticles,
            };
            // Dynamic and CPU-writable so that UpdateBufferData can overwrite it every frame. It
            // is sized from emitter.MaxParticles.
            this.particleBufferA = this.graphicsContext.Factory.CreateBuffer(ref particleBufferDescription);

            // Create quad vertex buffer (UV Coords)
            var bufferDescriptionQuad = new BufferDescription()
            {
                Flags = BufferFlags.VertexBuffer,
                Usage = ResourceUsage.Default,
                CpuAccess = ResourceCpuAccess.None,
                SizeInBytes = 2 * 4 * 4 * this.emitter.MaxParticles,
            };

            // The corner UVs (0,0), (1,0), (1,1), (0,1) repeat for every particle, so vertex k
            // gets corner k % 4. Each is 8 bytes, which matches the quad layout's stride of 8.
            Vector2[] vertices = new Vector2[]
            {
                Vector2.Zero,
                Vector2.UnitX,
                Vector2.One,
                Vector2.UnitY,
            };

            Vector2[] verticesQuad = new Vector2[this.maxParticles * 4];
            int numVertices = (int)this.maxParticles * 4;

            for (int i = 0; i < numVertices; ++i)
            {
                verticesQuad[i] = vertices[i % 4];
            }

            // A static buffer, written once here and never updated.
            this.particleBufferQuad = this.graphicsContext.Factory.CreateBuffer<Vector2>(verticesQuad, ref bufferDescriptionQuad);

            this.RefreshCPUMesh();
        }

        private void RefreshCPUMesh()
        {
            // The element offsets (Position at 0, a float at 12, Color at 16, a float at 44) must
            // match the memory layout of ParticleVertex, whose size is the stride.
            LayoutDescription particleLayout = new LayoutDescription()
            {
                Elements =
                {
                    new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, 0, 0),
                    new ElementDescription(ElementFormat.Float4, ElementSemanticType.Color, 0, 16),

                    // Align x16
                    new ElementDescription(ElementFormat.Float, ElementSemanticType.Normal, 0, 12),

                    // Align x16
                    new ElementDescription(ElementFormat.Float, ElementSemanticType.Normal, 1, 44),
                },

                Stride = StructSizeVertex,
            };

            VertexBuffer particleVertexBuffer = new VertexBuffer(this.particleBufferA, particleLayout);

            LayoutDescription layoutQuad = new LayoutDescription()
            {
                Elements =
                {
                    new ElementDescription(ElementFormat.Float2, ElementSemanticType.Normal, 2, 0),
                },

                Stride = 8,
            };

            VertexBuffer vertexBufferQuad = new VertexBuffer(this.particleBufferQuad, layoutQuad);
            
            if (this.maxParticles * 6 <= ParticlesManager.IndexBufferShortSize)
            {
                var sharedIndexShotBuffer = this.particlesManager.SharedIndexShortBuffer;
            }
            else
            {
                var sharedIndexBuffer = this.particlesManager.SharedIndexBuffer;
            }

            // The mesh reads two vertex streams, simulated vertices and corner UVs, with the
            // manager's shared index buffer. Assigning Mesh raises MeshChanged.
            this.Mesh = new Mesh(new VertexBuffer[]
            {
                particleVertexBuffer,
                vertexBufferQuad,
            },
            this.particlesManager.SharedIndexBuffer, PrimitiveTopology.TriangleList);
        }

        /// <summary>
        /// Adds every manager force whose category bits overlap the emitter's ForcesCategory; the
        /// Contains check prevents duplicates when this runs again. Removals come from the base
        /// class's OnForceRemoved. When forces are disabled, both collections are emptied.
        /// </summary>
        private void RefreshForces()
        {
            if (this.description.ForcesEnabled)
            {
                foreach (var force in this.particlesManager.Forces)
                {
                    if ((force.ForceCategory & this.emitter.ForcesCategory) != 0 &&
                        !this.forcesList.Contains(force))
                    {
                        this.forcesList.Add(force);
                    }
                }
            }
            else
            {
                this.forceComputeDictionary.Clear();
                this.forcesList.Clear();
            }
        }

        protected override void ClearResources()
        {
            // Drops the simulation arrays; CreateResources allocates new ones.
            this.particleVertices = null;
            this.particlesDataB = null;

            for (int i = 0; i < this.Mesh?.VertexBuffers?.Length; ++i)
            {
                var sharedMesh = this.Mesh.VertexBuffers[i];
                sharedMesh?.Buffer?.Dispose();
                sharedMesh?.Dispose();
            }            
        }

        protected override void Unitialize()
        {
        }

        /// <summary>
        /// Nothing to refresh: SimulateParticles keeps deadParticles up to date itself.
        /// </summary>
        protected override void RefreshCounters()
        {
        }
    }
}
