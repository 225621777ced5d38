/*
 * Base class for particle emitter simulators. It holds the state they share (emitter, description,
 * graphics services, particle counters, forces and material) and drives each frame's update.
 * Initialize must come first: it resolves services, creates the material, calls RefreshParticles
 * and subscribes to manager and emitter events, whose handlers only set dirty flags. Each frame,
 * UpdateParticles applies the pending material, size, property and reset changes, asks Spawn for a
 * count, balances it against free slots, and calls the subclass's UpdateParticlesMethod only while
 * particles are being emitted or are alive. BaseUnitialize removes the subscriptions and releases
 * the material.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Effects;
using Evergine.Framework.Extensions;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Particles.Asset;
using Evergine.Framework.Particles.Components;
using Evergine.Framework.Particles.Forces;
using Evergine.Framework.Particles.Helpers;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Particles
{
    public abstract class EmitterSimulator
    {
        /// <summary>
        /// StructSize of vertex buffer.
        /// </summary>
        internal static readonly uint StructSizeVertex = (uint)Unsafe.SizeOf<ParticleVertex>();

        /// <summary>
        /// Gets or sets the size of colors array texture.
        /// </summary>
        /// <value>The size of the colors texture array.</value>
        internal static readonly uint CurveArraySize = 256;

        protected ParticlesEmitter emitter;
        protected ParticlesComponent particlesComponent;
        protected ParticleEmitterDescription description;
        /// <summary>
        /// graphicsContext and clock are resolved from the application container in Initialize, and
        /// particlesManager, renderManager and assets come from its arguments; all of them are null
        /// until then.
        /// </summary>
        protected GraphicsContext graphicsContext;
        protected ParticlesManager particlesManager;
        protected BaseRenderManager renderManager;
        protected Clock clock;
        protected AssetSceneManager assets;
        
        /// <summary>
        /// Keyed by directive group, so each group holds one active directive and a later value
        /// replaces the earlier one. The values become Material.ActiveDirectivesNames.
        /// </summary>
        private Dictionary<string, string> materialDirectives = new Dictionary<string, string>();

        protected bool materialDirectivesDirty;

        /// <summary>
        /// Spawn requests beyond the free slots are carried into the next frame. For example, 10
        /// requested with 4 free emits 4 and keeps 6.
        /// </summary>
        private uint accumulatedNewParticles = 0;

        protected Evergine.Common.Graphics.Buffer particleBufferA;

        protected Evergine.Common.Graphics.Buffer particleBufferQuad;        
        
        /// <summary>
        /// Maximum number of particles.
        /// </summary>
        protected uint maxParticles = 1000;

        /// <summary>
        /// Copied from emitter.InvNoiseSize in RefreshProperties; it scales the noise lookup
        /// position.
        /// </summary>
        protected float invNoiseSize = 1;

        /// <summary>
        /// Consumed by UpdateParticles: isSizeDirty triggers RefreshResources and propertiesDirty
        /// triggers RefreshProperties; forcesDirty is handled by the subclass.
        /// </summary>
        protected bool isSizeDirty = true;
        protected bool forcesDirty = true;
        protected bool propertiesDirty = true;

        protected Vector4 initColorLineal;
        protected Vector4 initColorLineal2;
        /// <summary>
        /// Set by Reset and handled at the start of the next UpdateParticles, which has a command
        /// buffer.
        /// </summary>
        protected bool mustResetData;
        /// <summary>
        /// deadParticles counts free slots, up to maxParticles. newParticles is the number to emit
        /// this frame and is capped at deadParticles.
        /// </summary>
        protected uint deadParticles;
        protected uint newParticles;

        protected Dictionary<BaseForce, ComputeTaskDecorator> forceComputeDictionary = new Dictionary<BaseForce, ComputeTaskDecorator>();

        protected List<BaseForce> forcesList = new List<BaseForce>();

        protected List<uint> forceMask = new List<uint>();
        
        protected float lifeFactor = 1.0f;
        protected float timeFactor = 1.0f;        

        /// <summary>
        /// flag To Avoid Release when particle is refreshing the drawable resources, like material or mesh
        /// When Mesh changed, if erase mesh, and created again, this create a breal during the mesch change
        /// </summary>
        protected bool isRefreshingResources;

        /// <summary>
        /// Backing field for Mesh. BaseClearResources writes it directly, without raising
        /// MeshChanged.
        /// </summary>
        protected Mesh mesh;

        public abstract bool ComputeResolved { get; }

        public EmitterSimulator(ParticlesComponent component, ParticlesEmitter emitter)
        {
            this.emitter = emitter;
            this.particlesComponent = component;
            this.description = this.emitter.Description;
            this.timeFactor = this.particlesComponent.TimeFactor;
            this.lifeFactor = this.particlesComponent.LifeFactor;
        }

        private void OnPropertyChanged(object sender, string e)
        {
            // Only flags the change; RefreshProperties applies it at the next UpdateParticles.
            this.propertiesDirty = true;
        }

        private void OnSizeChanged(object sender, string e)
        {
            this.isSizeDirty = true;
            this.propertiesDirty = true;
        }

        internal void ModifyMatDirective(string directiveGroup, string directive)
        {
            // Assigning by group replaces any earlier directive of that group. The flag pushes the
            // set to the material on the next simulated frame.
            this.materialDirectives[directiveGroup] = directive;
            this.materialDirectivesDirty = true;
        }

        internal void UpdateParticles(CommandBuffer commandBuffer, TimeSpan gameTime)
        {
            // Skipped while RefreshResources is rebuilding, so no update runs against half-built
            // buffers.
            if (isRefreshingResources)
            {
                return;
            }

            // Runs every frame so that texture, sampler and layer changes on the emitter reach the
            // material.
            this.RefreshMaterial();

            if (this.isSizeDirty)
            {
                this.RefreshResources();
            }

            if (this.propertiesDirty)
            {
                this.RefreshProperties();
            }

            if (this.mustResetData)
            {
                this.BaseResetData(commandBuffer);
                this.mustResetData = false;
            }

            // When not emitting, newParticles is 0, so existing particles finish their lives and
            // no new ones are emitted.
            if (this.IsEmitting && emitter.Spawn != null)
            {
                this.newParticles = emitter.Spawn.SpawnParticles(gameTime, this);
            }
            else
            {
                this.newParticles = 0;
            }

            // Runs before the budget below so the subclass can bring deadParticles up to date
            // first.
            this.RefreshCounters();

            // Trace: 10 requested with 4 free gives 4 now and 6 kept. If the next frame requests 3
            // with 8 free, it emits min(8, 3 + 6) = 8 and the carry resets to 0, so the ninth
            // request is dropped.
            if (this.newParticles > this.deadParticles)
            {
                this.accumulatedNewParticles = this.newParticles - this.deadParticles;
                this.newParticles = this.deadParticles;
            }
            else
            {
                this.newParticles = Math.Min(this.deadParticles, this.newParticles + this.accumulatedNewParticles);
                this.accumulatedNewParticles = 0;
            }

            // Once every slot is free and nothing is to be emitted, the whole subclass update is
            // skipped, including the buffer upload.
            this.IsSimulating = this.newParticles > 0 || this.deadParticles < this.maxParticles;

            if (this.IsSimulating)
            {
                if (emitter.ShapeEmitter != null)
                {
                    // Shape parameters are refreshed before the subclass emits particles from that
                    // shape.
                    emitter.ShapeEmitter.RefreshShapeParameters(commandBuffer, this);
                }

                this.UpdateParticlesMethod(commandBuffer, gameTime);

                // Camera axes are pushed to the material on every simulated frame; this needs an
                // active 3D camera.
                this.Material.Matrices_CameraUp = this.renderManager.ActiveCamera3D.Transform.Up;
                this.Material.Matrices_CameraRight = this.renderManager.ActiveCamera3D.Transform.Right;

                if (this.materialDirectivesDirty)
                {
                    // Only the directive values are passed, in dictionary enumeration order.
                    this.Material.ActiveDirectivesNames = this.materialDirectives.Select(k => k.Value).ToArray();
                    this.materialDirectivesDirty = false;
                }
            }
        }

        /// <summary>
        /// The update method of derived classes.
        /// </summary>
        /// <param name="commandBuffer">The rendering context.</param>
        /// <param name="elapsedTime">Elapsed game time.</param>
        protected abstract void UpdateParticlesMethod(CommandBuffer commandBuffer, TimeSpan elapsedTime);

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value><c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        public bool IsInitialized { get; private set; }

        public Effects.ParticlesEffect Material { get; private set; }

        public ParticlesEmitter Info
        {
            get
            {
                return this.emitter;
            }
        }

        /// <summary>
        /// Gets a value whether simulator is emitting new particles.
        /// </summary>
        public bool IsEmitting { get; private set; }

        /// <summary>
        /// Gets a value whether simulator is updating or not.
        /// </summary>
        public bool IsSimulating { get; private set; }

        /// <summary>
        /// Gets the mesh used to render particles.
        /// </summary>
        public Mesh Mesh
        {
            get
            {
                return this.mesh;
            }

            // Subclasses set the new mesh here, which notifies MeshChanged listeners.
            protected set
            {
                this.mesh = value;
                this.MeshChanged?.Invoke(this, value);
            }
        }

        public ParticlesComponent Component
        {
            get
            {
                return this.particlesComponent;
            }
        }

        /// <summary>
        /// Notifies when <see cref="Mesh"/> has changed.
        /// </summary>
        public event EventHandler<Mesh> MeshChanged;

        /// <summary>
        /// Do unitialize actions.
        /// </summary>
        protected abstract void Unitialize();

        protected abstract void ResetData(CommandBuffer commandBuffer);
        protected abstract void CreateResources();

        protected abstract void RefreshCounters();

        protected abstract void ClearResources();

        /// <summary>
        /// Initializes the specified graphics context.
        /// </summary>
        /// <param name="particlesManager">Particles manager.</param>
        /// <param name="renderManager">The Render manager.</param>
        /// <param name="assets">The Asset scene manager.</param>
        public void Initialize(ParticlesManager particlesManager, RenderManager renderManager, AssetSceneManager assets)
        {
            this.particlesManager = particlesManager;
            this.renderManager = renderManager;
            this.assets = assets;
            // Services are resolved before RefreshParticles, because subclass resource creation
            // uses graphicsContext and particlesManager.
            this.graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();
            this.clock = Application.Current.Container.Resolve<Clock>();
            this.CreateMaterial();
            // Runs after CreateMaterial, since resource creation calls ModifyMatDirective, and
            // properties later read Material.
            this.RefreshParticles();
            this.particlesManager.RegisterParticleSystem(this);
            this.particlesManager.ForceAdded += this.OnForceAdded;
            this.particlesManager.ForceChanged += this.OnForceChanged;
            this.particlesManager.ForceRemoved += this.OnForceRemoved;
            // Emitter change events are subscribed only after resources exist.
            this.IsInitialized = true;
            this.emitter.PropertyChanged += this.OnPropertyChanged;
            this.emitter.SizeChanged += this.OnSizeChanged;
        }

        protected virtual void RefreshParticles()
        {
            // Overrides call this base and then rebuild their own state.
            this.forcesDirty = true;
        }

        protected virtual void RefreshProperties()
        {            
            // Caches the colors as Vector4 and the noise scale for fast use in emission, then
            // refreshes the directives that depend on texture, simulation space and highlight
            // settings.
            this.initColorLineal = this.emitter.InitColorLineal.AsVector4;
            this.initColorLineal2 = this.emitter.InitColorLineal2.AsVector4;
            this.invNoiseSize = this.emitter.InvNoiseSize;
            this.propertiesDirty = false;

            this.ModifyMatDirective("Diffuse", this.Material.ParticleTexture != null ? "DIFF" : "DIFF_OFF");
            this.ModifyMatDirective("Space", description.SimulationSpace.ToDirective());
            this.ModifyMatDirective("PreserveHighlights", this.description.PreserveHighlights ? "HIGHLIGHTS" : "HIGHLIGHTS_OFF");
        }

        private void OnForceAdded(object sender, BaseForce e)
        {
            this.forcesDirty = true;
        }

        private void OnForceRemoved(object sender, BaseForce e)
        {
            // Removal happens immediately, because RefreshForces only ever adds forces.
            this.forceComputeDictionary.Remove(e);
            this.forcesList.Remove(e);
            this.forcesDirty = true;
        }

        private void OnForceChanged(object sender, BaseForce e)
        {
            this.forcesDirty = true;
        }

        /// <summary>
        /// Do unitialize actions.
        /// </summary>
        public void BaseUnitialize()
        {
            // Mirrors Initialize: events are unsubscribed, the material is released, and the
            // subclass's Unitialize runs last.
            this.IsInitialized = false;
            // Force events are unsubscribed here.
            this.particlesManager.ForceAdded -= this.OnForceAdded;
            this.particlesManager.ForceChanged -= this.OnForceChanged;
            this.particlesManager.ForceRemoved -= this.OnForceRemoved;
            this.particlesManager.UnregisterParticleSystem(this);
            this.ClearMaterial();
            this.emitter.PropertyChanged -= this.OnPropertyChanged;
            this.emitter.SizeChanged -= this.OnSizeChanged;
            this.Unitialize();
        }

        private void CreateMaterial()
        {
            // ClearMaterial unloads the same ID.
            var effect = this.assets.Load<Graphics.Effects.Effect>(DefaultResourcesIDs.ParticleEffectID);
            this.Material = new ParticlesEffect(effect);
            this.RefreshMaterial();
        }

        private void RefreshMaterial()
        {
            // Each material property is reassigned only when it differs from the emitter's.
            if (this.emitter.Texture != this.Material.ParticleTexture)
            {
                this.Material.ParticleTexture = this.emitter.Texture;
            }

            if (this.emitter.SamplerState != this.Material.Sampler)
            {
                // When the emitter has no sampler, the texture's own sampler is used.
                this.Material.Sampler = this.emitter.SamplerState ?? this.emitter.Texture?.Sampler;
            }

            if (this.emitter.RenderLayer != this.Material.LayerDescription)
            {
                this.Material.LayerDescription = this.emitter.RenderLayer;
            }            
        }

        private void ClearMaterial()
        {
            if (this.Material != null)
            {
                this.assets.Unload(DefaultResourcesIDs.ParticleEffectID);
                this.Material.Dispose();
                this.Material = null;
            }
        }

        public void StartEmitting()
        {
            this.IsEmitting = true;
            // Resetting Spawn lets emission start fresh rather than continue from an earlier
            // state.
            this.emitter.Spawn?.Reset();
        }

        public void StopEmitting()
        {
            // Live particles keep simulating until their lives end; only new emission stops.
            this.IsEmitting = false;
        }

        public void Reset()
        {
            // Deferred to the next UpdateParticles, which supplies the command buffer.
            this.mustResetData = true;
        }

        private void BaseResetData(CommandBuffer commandBuffer)
        {
            // Set before the subclass reset so the free-slot count matches the emptied slots.
            this.deadParticles = this.maxParticles;
            this.ResetData(commandBuffer);
        }

        private void BaseCreateResources()
        {
            this.isSizeDirty = false;
            this.forcesDirty = true;
            // The directive follows ComputeResolved, so the material matches where particles are
            // resolved.
            this.ModifyMatDirective("SBuffer", this.ComputeResolved ? "SBUFFER" : "SBUFFER_OFF");
            this.CreateResources();
        }

        /// <summary>
        /// Refreshes the resources.
        /// </summary>
        protected void RefreshResources()
        {
            // Capped by the manager's limit. For example, with a limit of 5000 and an emitter
            // maximum of 8000, maxParticles is 5000.
            this.maxParticles = Math.Min(this.particlesManager.ParticlesLimit, this.emitter.MaxParticles);
            // Brackets the rebuild so that UpdateParticles returns early until it finishes.
            isRefreshingResources = true;
            BaseClearResources();
            this.BaseCreateResources();
            isRefreshingResources = false;
        }

        private void BaseClearResources()
        {
            // Cleared without raising MeshChanged; the subclass sets the new mesh through Mesh
            // during CreateResources.
            this.mesh = null;
            this.ClearResources();
        }
    }
}
