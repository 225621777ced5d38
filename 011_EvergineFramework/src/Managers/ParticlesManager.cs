/*
 * Keeps the shared GPU and CPU resources that particle emitters draw from and updates those
 * emitters once per frame. When the manager is attached, it reads the compute capability, builds
 * the random noise (a 3D vector array, plus a 3D texture when compute is supported), takes the
 * presenter's graphics queue as its compute queue and fills the quad index buffers. Each Update
 * records one command buffer, lets every initialized emitter add its particle work, then submits
 * and waits. Forces and emitters are registered in lists, and the force methods raise events on
 * changes. Per-entity mesh data is created lazily and cached per entity.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Particles;
using Evergine.Framework.Particles.Forces;
using Evergine.Framework.Particles.Helpers;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// Particles content manager
    /// </summary>
    public class ParticlesManager : UpdatableSceneManager
    {
        /// <summary>
        /// Supplies the factory for every buffer and texture made here, and the capability flag
        /// that decides whether the noise texture is built.
        /// </summary>
        [BindService]
        private GraphicsContext graphicsContext = null;

        /// <summary>
        /// Used only to borrow its graphics command queue, which becomes ComputeCommandQueue.
        /// </summary>
        [BindService]
        private GraphicsPresenter graphicsPresenter = null;

        /// <summary>
        /// One generator serves both the noise array and the noise texture, so each refresh draws
        /// new values.
        /// </summary>
        private FastRandom random = new FastRandom();
        /// <summary>
        /// The number of indices of the shared short index buffer.
        /// </summary>
        public static readonly uint IndexBufferShortSize = (ushort.MaxValue / 4) * 4;

        /// <summary>
        /// The particles limit.
        /// </summary>
        public uint particlesLimit = 2790000;

        /// <summary>
        /// The noise scale.
        /// </summary>
        private int noiseSize = 64;

        /// <summary>
        /// List order is the order in which Update advances emitters. Its count also decides
        /// whether RefreshIndexBuffer releases the buffers it replaces.
        /// </summary>
        private List<EmitterSimulator> emitters = new List<EmitterSimulator>();
        /// <summary>
        /// Raised only by RefreshForce, and only for a force already in the list.
        /// </summary>
        internal event EventHandler<BaseForce> ForceChanged;
        /// <summary>
        /// Raised by RegisterForce only when the force was not already present.
        /// </summary>
        internal event EventHandler<BaseForce> ForceAdded;
        /// <summary>
        /// Raised by UnregisterForce only when the force was actually present.
        /// </summary>
        internal event EventHandler<BaseForce> ForceRemoved;
        private List<BaseForce> forces = new List<BaseForce>();

        /// <summary>
        /// Cache keyed by entity. An entry is built and refreshed once on first request and stays
        /// until RemoveEntitySource drops it.
        /// </summary>
        private Dictionary<Entity, EntityMeshComputeData> meshDataComputeDictionary = new Dictionary<Entity, EntityMeshComputeData>();
        private Dictionary<Entity, EntityMeshCPUData> meshDataCPUDictionary = new Dictionary<Entity, EntityMeshCPUData>();

        private Texture randomTexture;
        /// <summary>
        /// Holds noiseSize cubed vectors, so 64 gives 262,144 entries.
        /// </summary>
        private Vector3[,,] randomMatrix;

        /// <summary>
        /// Must be set before RefreshNoise runs, because it decides whether a noise texture is
        /// created at all.
        /// </summary>
        public bool IsComputeEnabled { get; private set; }

        /// <summary>
        /// Gets the forces.
        /// </summary>
        /// <value>
        /// The forces.
        /// </value>
        public IEnumerable<BaseForce> Forces
        {
            get
            {
                return this.forces;
            }
        }

        /// <summary>
        /// Occurs when [noise changed].
        /// </summary>
        public event EventHandler NoiseChanged;

        /// <summary>
        /// Gets the graphic command queue.
        /// </summary>
        /// <value>
        /// The command queue.
        /// </value>
        public CommandQueue ComputeCommandQueue { get; private set; }

        /// <summary>
        /// Gets the index buffer shared by all particles.
        /// </summary>
        /// <value>
        /// The index buffer.
        /// </value>
        public IndexBuffer SharedIndexBuffer { get; private set; }

        /// <summary>
        /// Gets the index short buffer shared by all particles.
        /// </summary>
        /// <value>
        /// The index buffer.
        /// </value>
        public IndexBuffer SharedIndexShortBuffer { get; private set; }

        /// <summary>
        /// Gets or sets the particles limit.
        /// </summary>
        /// <value>
        /// The particles limit.
        /// </value>
        public uint ParticlesLimit
        {
            get
            {
                return this.particlesLimit;
            }

            set
            {
                this.particlesLimit = value;
                // When detached, the new limit is only stored and takes effect at the next attach
                // through CreateGraphicResources.
                if (this.IsAttached)
                {
                    this.RefreshIndexBuffer();
                }
            }
        }

        /// <summary>
        /// Gets or sets the noise scale.
        /// </summary>
        /// <value>
        /// The noise scale.
        /// </value>
        public int NoiseSize
        {
            get
            {
                return this.noiseSize;
            }

            set
            {
                this.noiseSize = value;
                // When detached, the size is only stored. The noise is rebuilt with it on the next
                // attach.
                if (this.IsAttached)
                {
                    this.RefreshNoise();
                }
            }
        }

        /// <summary>
        /// Gets the random texture.
        /// </summary>
        /// <value>
        /// The random texture.
        /// </value>
        public Texture RandomTexture
        {
            get
            {
                return this.randomTexture;
            }
        }

        /// <summary>
        /// Gets the random matrix.
        /// </summary>
        /// <value>
        /// The random matrix.
        /// </value>
        public Vector3[,,] RandomMatrix
        {
            get
            {
                return this.randomMatrix;
            }
        }

        /// <summary>
        /// Updates the specified gameTime.
        /// </summary>
        /// <param name="gameTime">The gameTime.</param>
        public override void Update(TimeSpan gameTime)
        {
            // Compute Commands
            var computeCommandBuffer = this.ComputeCommandQueue.CommandBuffer();
            // The queue is the one assigned in OnAttached, so Update needs the manager to be
            // attached first.
            computeCommandBuffer.Begin();
            computeCommandBuffer.BeginDebugMarker("ParticleCompute");

            // Update all emitters
            foreach (var emitter in this.emitters)
            {
                if (emitter.IsInitialized)
                {
                    // Emitters that are not yet initialized are skipped this frame but stay
                    // registered.
                    emitter.UpdateParticles(computeCommandBuffer, gameTime);
                }
            }

            // Commands
            computeCommandBuffer.EndDebugMarker();
            computeCommandBuffer.End();
            computeCommandBuffer.Commit();

            // Submit CommandList.
            this.ComputeCommandQueue.Submit();
            // Blocks until the queue finishes, so the work from every emitter is complete before
            // Update returns.
            this.ComputeCommandQueue.WaitIdle();
        }

        internal void RegisterParticleSystem(EmitterSimulator particleSystem)
        {
            // Prevents duplicates, so an emitter is never updated twice in one frame.
            if (!this.emitters.Contains(particleSystem))
            {
                this.emitters.Add(particleSystem);
            }
        }

        internal void UnregisterParticleSystem(EmitterSimulator particleSystem)
        {
            // Removing an emitter that is not registered has no effect.
            this.emitters.Remove(particleSystem);
        }

        /// <summary>
        /// Called when [attached].
        /// </summary>
        /// <returns></returns>
        protected override bool OnAttached()
        {
            // Read first because RefreshNoise below depends on it.
            this.IsComputeEnabled = this.graphicsContext.Capabilities.IsComputeShaderSupported;

            // Also raises NoiseChanged, so listeners may receive it during attach.
            this.RefreshNoise();
            this.CreateComputeResources();
            this.CreateGraphicResources();

            return base.OnAttached();
        }

        /// <summary>
        /// Called when [detached].
        /// </summary>
        protected override void OnDetached()
        {
            // After the base call, the manager releases both index buffers, the noise texture and
            // the noise array, so a later attach rebuilds them all.
            base.OnDetached();

            this.SharedIndexBuffer?.Buffer?.Dispose();
            this.SharedIndexBuffer?.Dispose();
            this.SharedIndexBuffer = null;

            this.SharedIndexShortBuffer.Buffer?.Dispose();
            this.SharedIndexShortBuffer?.Dispose();
            this.SharedIndexShortBuffer = null;

            this.DestroyNoiseTexture();
            this.randomMatrix = null;
        }

        #region Private methods
        private void CreateGraphicResources()
        {
            this.RefreshIndexBuffer();
        }

        private void CreateComputeResources()
        {
            // No separate queue is created: compute work shares the presenter's graphics queue.
            this.ComputeCommandQueue = this.graphicsPresenter.GraphicsCommandQueue;
        }

        private void RefreshIndexBuffer()
        {
            // The replaced buffers are released unless a registered emitter's mesh still draws
            // with them.
            if (this.emitters.Count == 0)
            {
                this.SharedIndexBuffer?.Buffer?.Dispose();
                this.SharedIndexBuffer?.Dispose();
                this.SharedIndexShortBuffer?.Buffer?.Dispose();
                this.SharedIndexShortBuffer?.Dispose();
            }

            // Create index buffer
            var indices = new uint[this.particlesLimit * 6];
            // Each particle is a quad of 4 vertices drawn as two triangles, so the array holds
            // particlesLimit times 6 entries. The default limit gives 16,740,000 indices.
            var count = indices.Length;

            uint i = 0;
            uint startV = 0;
            while (i < count)
            {
                // Particle 1 starts at vertex 4 and yields 4,6,5 and 4,7,6: triangles (v, v+2,
                // v+1) and (v, v+3, v+2) sharing the diagonal v to v+2.
                indices[i] = startV;
                indices[i + 1] = startV + 2;
                indices[i + 2] = startV + 1;
                indices[i + 3] = startV;
                indices[i + 4] = startV + 3;
                indices[i + 5] = startV + 2;
                i += 6;
                startV += 4;
            }

            // Sized at 4 bytes per index, so the default limit needs 66,960,000 bytes.
            BufferDescription bufferDescription = new BufferDescription((uint)(IndexFormat.UInt32.GetSizeInBytes() * indices.Length), BufferFlags.IndexBuffer, ResourceUsage.Default);
            var buffer = this.graphicsContext.Factory.CreateBuffer(indices, ref bufferDescription);
            this.SharedIndexBuffer = new IndexBuffer(buffer, IndexFormat.UInt32);

            // Create short buffer
            var indicesShort = new ushort[IndexBufferShortSize];

            // IndexBufferShortSize is (65535/4)*4 = 65532. That is exactly 10,922 quads of 6, so
            // the loop never writes past the end, and the highest index, 43,687, fits in a ushort.
            count = indicesShort.Length;
            ushort s = 0;
            i = 0;
            while (i < count)
            {
                indicesShort[i] = s;
                indicesShort[i + 1] = (ushort)(s + 2);
                indicesShort[i + 2] = (ushort)(s + 1);
                indicesShort[i + 3] = s;
                indicesShort[i + 4] = (ushort)(s + 3);
                indicesShort[i + 5] = (ushort)(s + 2);
                i += 6;
                s += 4;
            }

            bufferDescription = new BufferDescription((uint)(IndexFormat.UInt16.GetSizeInBytes() * indicesShort.Length), BufferFlags.IndexBuffer, ResourceUsage.Default);
            buffer = this.graphicsContext.Factory.CreateBuffer(indicesShort, ref bufferDescription);
            this.SharedIndexShortBuffer = new IndexBuffer(buffer, IndexFormat.UInt16);
        }

        private string GetShaderSource(string shader)
        {
            // Get all embedded resources from the assembly.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string prefix = "HLSL";
            string ext = ".fx";

            string shaderCode;
            // The resource name is built from the namespace prefix, the HLSL folder, the shader
            // name and .fx.
            using (Stream stream = assembly.GetManifestResourceStream($"Evergine.Framework.Shaders.{prefix}.{shader}{ext}"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    shaderCode = reader.ReadToEnd();
                }
            }

            return shaderCode;
        }

        private void RefreshNoise()
        {
            // The vector array is regenerated even without compute support, so CPU simulation
            // still gets noise.
            this.CreateRandomMatrix();

            if (this.IsComputeEnabled)
            {
                // The previous texture is disposed before a new one replaces it, so only one noise
                // texture exists at a time.
                if (this.randomTexture != null)
                {
                    this.DestroyNoiseTexture();
                }

                this.CreateRandomTexture();
            }

            this.NoiseChanged?.Invoke(this, new EventArgs());
        }

        private void DestroyNoiseTexture()
        {
            this.randomTexture?.Dispose();
            this.randomTexture = null;
        }

        private void CreateRandomMatrix()
        {
            // Create noise matrix
            this.randomMatrix = new Vector3[this.noiseSize, this.noiseSize, this.noiseSize];

            // Set random 3d values
            for (int z = 0; z < this.noiseSize; z++)
            {
                for (int y = 0; y < this.noiseSize; y++)
                {
                    for (int x = 0; x < this.noiseSize; x++)
                    {
                        // Each component is NextDouble scaled by 2 and shifted by -1. A draw of
                        // 0.75 gives 0.5.
                        this.randomMatrix[x, y, z].X = -1 + (2 * (float)this.random.NextDouble());
                        this.randomMatrix[x, y, z].Y = -1 + (2 * (float)this.random.NextDouble());
                        this.randomMatrix[x, y, z].Z = -1 + (2 * (float)this.random.NextDouble());
                    }
                }
            }
        }

        private void CreateRandomTexture()
        {
            Console.WriteLine("Create random texture");

            PixelFormat textureFormat = PixelFormat.R8G8B8A8_UNorm;

            TextureDescription textureDescription = new TextureDescription
            {
                Type = TextureType.Texture3D,
                Depth = (uint)this.noiseSize,
                Width = (uint)this.noiseSize,
                Height = (uint)this.noiseSize,
                Format = textureFormat,
                MipLevels = 1,
                ArraySize = 1,
                Flags = TextureFlags.ShaderResource,
            };

            // Values to bytes
            var bytes = new byte[this.noiseSize * this.noiseSize * this.noiseSize * 4];

            // Set random 3d values
            int i = 0;
            // z is the outer loop and x the inner one, so the bytes run x along a row, then rows,
            // then slices. This matches the row and slice pitch passed with the data.
            for (int z = 0; z < this.noiseSize; z++)
            {
                for (int y = 0; y < this.noiseSize; y++)
                {
                    for (int x = 0; x < this.noiseSize; x++)
                    {
                        // The array is filled again here with fresh values, so after RefreshNoise
                        // the array and the texture hold the same random vectors.
                        this.randomMatrix[x, y, z].X = -1 + (2 * (float)this.random.NextDouble());
                        this.randomMatrix[x, y, z].Y = -1 + (2 * (float)this.random.NextDouble());
                        this.randomMatrix[x, y, z].Z = -1 + (2 * (float)this.random.NextDouble());

                        bytes[i++] = (byte)(this.randomMatrix[x, y, z].X * 255);
                        bytes[i++] = (byte)(this.randomMatrix[x, y, z].Y * 255);
                        bytes[i++] = (byte)(this.randomMatrix[x, y, z].Z * 255);
                        // The fourth channel gets an independent random byte, taken from the low 8
                        // bits of Next().
                        bytes[i++] = (byte)(this.random.Next() & 255);
                    }
                }
            }

            // At 4 bytes per pixel and size 64, a row is 256 bytes and a slice is 16,384 bytes.
            uint rowPitch = textureFormat.GetSizeInBytes((uint)this.noiseSize, 1, 1, 1);
            uint slicePitch = textureFormat.GetSizeInBytes((uint)this.noiseSize, (uint)this.noiseSize, 1, 1);

            DataBox[] dataBoxes = new DataBox[] { new DataBox(bytes, rowPitch, slicePitch) };

            this.randomTexture = this.graphicsContext.Factory.CreateTexture(dataBoxes, ref textureDescription);
        }
        #endregion

        internal void RegisterForce(BaseForce force)
        {
            // Adding the same force twice neither duplicates it nor raises ForceAdded again.
            if (!this.forces.Contains(force))
            {
                this.forces.Add(force);
                this.ForceAdded?.Invoke(this, force);
            }
        }

        internal void UnregisterForce(BaseForce force)
        {
            // Removing an unknown force is silent and raises no event.
            if (this.forces.Contains(force))
            {
                this.forces.Remove(force);
                this.ForceRemoved?.Invoke(this, force);
            }
        }

        internal void RefreshForce(BaseForce force)
        {
            if (this.forces.Contains(force))
            {
                this.ForceChanged?.Invoke(this, force);
            }
        }

        internal EntityMeshComputeData GetComputeEntitySource(Entity entity)
        {
            // RefreshEntity runs only when the entry is first created. Later calls return the
            // cached data unchanged.
            if (!this.meshDataComputeDictionary.TryGetValue(entity, out var data))
            {
                data = new EntityMeshComputeData(this.graphicsContext);
                this.meshDataComputeDictionary[entity] = data;
                data.RefreshEntity(entity);
            }

            return data;
        }

        internal EntityMeshCPUData GetCPUEntitySource(Entity entity)
        {
            if (!this.meshDataCPUDictionary.TryGetValue(entity, out var data))
            {
                data = new EntityMeshCPUData();
                this.meshDataCPUDictionary[entity] = data;
                data.RefreshEntity(entity);
            }

            return data;
        }

        internal void RemoveEntitySource(Entity entity)
        {
            // Both caches are cleared, so the next request for this entity builds and refreshes
            // new data.
            this.meshDataComputeDictionary.Remove(entity);
            this.meshDataCPUDictionary.Remove(entity);
        }
    }
}
