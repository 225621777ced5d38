using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Common.Helpers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Particles.Asset;
using Evergine.Framework.Particles.Helpers;
using Evergine.Framework.Particles.Shape;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Dependencies;
using Evergine.Common.Helpers;

namespace Evergine.Framework.Particles.Components
{
    /// <summary>
    /// Plays a particle system asset by keeping one simulator per emitter of the asset. Whether
    /// simulation runs on compute or CPU is chosen each time the simulators are rebuilt, from
    /// ForceCPUParticles and the manager's compute support.
    /// </summary>
    public class ParticlesComponent : Component
    {
        private bool forceCPU;
        /// <summary>
        /// Rebuilt on each refresh. It is empty until a particle system is set and the component is
        /// attached.
        /// </summary>
        private List<EmitterSimulator> emitters = new List<EmitterSimulator>();
        private bool computeResolved;

        /// <summary>
        /// Gets a value indicating whether is Emitting any particle.
        /// </summary>
        public bool IsEmitting =>
            this.emitters.Any(e => e.IsEmitting);

        /// <summary>
        /// Gets a value indicating whether is simulating updating emitters.
        /// </summary>
        public bool IsSimulating =>
            this.emitters.Any(e => e.IsSimulating);

        /// <summary>
        /// Reference to particle system asset
        /// </summary>
        private LoadableDependencyLink<Framework.Particles.Asset.ParticleSystem> particleSystemLink;

        /// <summary>
        /// Reference to particle manager
        /// </summary>
        [BindSceneManager(false, false)]
        private ParticlesManager particlesManager;

        /// <summary>
        /// Indicates if EmitAutomatically EmitterParticlesComponent is
        /// true (default) all emitters are created at start.
        /// </summary>
        public bool EmitAutomatically = true;

        /// <summary>
        /// Reference to AssetSceneManager
        /// </summary>
        [BindSceneManager(false, true)]
        private AssetSceneManager assets;

        /// <summary>
        /// Source entity ID.
        /// </summary>
        private Guid sourceEntityId;

        /// <summary>
        /// Source entity
        /// </summary>
        private Entity sourceEntity;

        /// <summary>
        /// Entity Source Data
        /// </summary>
        private EntityMeshData entityMeshData;
        /// <summary>
        /// Stays null unless some emitter's shape needs an entity source and the source entity is
        /// attached.
        /// </summary>
        internal EntityMeshData EntityMeshData => this.entityMeshData;

        /// <summary>
        /// Dynamic life factor.
        /// </summary>
        public float LifeFactor = 1.0f;

        /// <summary>
        /// Dynamic time factor.
        /// </summary>
        public float TimeFactor = 1.0f;

        /// <summary>
        /// Binding reference to Transform
        /// </summary>
        [BindComponent]
        public Transform3D Transform;

        /// <summary>
        /// Emitters associated with Particle System.
        /// </summary>
        public IEnumerable<EmitterSimulator> Emitters => this.emitters;

        /// <summary>
        /// Occurs when a new partical system was updated.
        /// </summary>
        public event EventHandler<ParticleSystem> ParticleSystemUpdated;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParticlesComponent"/> class.
        /// </summary>
        public ParticlesComponent()
        {
            // DependencyLinks
            this.particleSystemLink = LoadableDependenciesManager.RegisterPropertyDependencyLink<Framework.Particles.Asset.ParticleSystem>(this, "ParticleSystem");
        }

        /// <summary>
        /// Start emitting particles from all emitters
        /// </summary>
        public void StartEmitting()
        {
            foreach (var emitter in this.emitters)
            {
                emitter.StartEmitting();
            }
        }

        /// <summary>
        /// Stop emitting particles from all emitters
        /// </summary>
        public void StopEmitting()
        {
            foreach (var emitter in this.emitters)
            {
                emitter.StopEmitting();
            }
        }

        /// <summary>
        /// Reset all emitters
        /// </summary>
        public void Reset()
        {
            foreach (var emitter in this.emitters)
            {
                emitter.Reset();
            }
        }

        /// <summary>
        /// Gets or sets a ParticleSystem.
        /// </summary>
        /// <value>The ParticleSystem.</value>
        public Framework.Particles.Asset.ParticleSystem ParticleSystem
        {
            get
            {
                return this.particleSystemLink.Value;
            }

            set
            {
                // Cleanup must run while the link still holds the old asset, so that the handlers
                // are unhooked from the old asset and not the new one.
                this.ClearParticleSystem();
                this.particleSystemLink.Value = value;
                // Before attachment there is no manager yet, so building is left to OnAttached.
                if (this.IsAttached)
                {
                    this.RefreshParticleSystem();
                }
            }
        }

        /// <summary>
        /// Forces CPU to execute this emitter. 
        /// If plarform hasn't compute shaders this property is ignored and CPU is always used.
        /// Warning: calling this property after an automatic assignment will emit a cpu simulation and some lost of particles
        /// </summary>
        public bool ForceCPUParticles
        {
            get
            {
                return this.forceCPU;
            }

            set
            {
                // Any change rebuilds every simulator. Repeating the same value is skipped, so the
                // running particles are not lost for nothing.
                if (this.forceCPU != value)
                {
                    this.forceCPU = value;
                    if (this.IsAttached)
                    {
                        // This is recorded here only. The simulator and mesh-data choices read
                        // forceCPU and the manager directly.
                        this.computeResolved = !this.forceCPU && this.particlesManager.IsComputeEnabled;
                        this.ClearParticleSystem();
                        this.RefreshParticleSystem();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the source entity ID.
        /// </summary>
        [DontRenderProperty]
        public Guid SourceEntityId
        {
            get
            {
                return this.sourceEntityId;
            }

            set
            {
                if (this.sourceEntityId != value)
                {
                    this.sourceEntityId = value;
                    // Before Start the id is only stored. Start resolves it, once the entity
                    // manager can find entities.
                    if (this.IsStarted)
                    {
                        this.SourceEntity = this.Managers.EntityManager.Find(this.sourceEntityId);
                    }
                }
            }
        }

        [IgnoreEvergine]
        public Entity SourceEntity
        {
            get
            {
                return this.sourceEntity;
            }

            set
            {
                if (this.sourceEntity != value)
                {
                    // The old source has to be released before the field is overwritten, because
                    // ClearMeshData works on this.sourceEntity.
                    this.ClearMeshData();
                    this.sourceEntity = value;
                    // Keeps the id in step with the entity, so that setting SourceEntityId later
                    // to the same entity is a no-op.
                    this.sourceEntityId = this.sourceEntity != null ? this.sourceEntity.Id : Guid.Empty;
                    if (this.IsAttached)
                    {
                        this.RefreshMeshData();
                    }

                    this.SourceEntityChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Event fired when the SourceEntity changes.
        /// </summary>
        public event EventHandler<Entity> SourceEntityChanged;

        /// <summary>
        /// Gets or sets the source entity path.
        /// </summary>
        [IgnoreEvergine]
        public string SourceEntityPath
        {
            get
            {
                return this.sourceEntity?.EntityPath;
            }

            set
            {
                // Before Start, a path that is set is dropped and not stored.
                if (this.IsStarted)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The path is resolved from the owner entity. If nothing is found, the
                        // source becomes null.
                        this.SourceEntity = this.Owner?.Find(value);
                    }
                    else
                    {
                        this.SourceEntity = null;
                    }
                }
            }
        }

        /// <summary>
        /// Executes when the component is attached
        /// </summary>
        /// <returns>Indicates if it has been attached.</returns>
        protected override bool OnAttached()
        {
            // A manager bound by the scene is used as it is. Otherwise an existing one is reused,
            // and one is created only when there is none. This way the component and the renderer
            // share the same instance.
            if (this.particlesManager == null)
            {
                var particlesManager = this.Managers.FindManager<ParticlesManager>(throwException: false);
                if (particlesManager == null)
                {
                    this.particlesManager = new ParticlesManager();
                    this.Managers.AddManager(this.particlesManager);
                }
                else
                {
                    this.particlesManager = particlesManager;
                }
            }

            // This must run after the manager exists, because simulators and mesh data need it.
            this.RefreshParticleSystem();

            return base.OnAttached();
        }

        /// <summary>
        /// Executes when the component is starting
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // This releases any source picked up before Start, then resolves the stored id again.
            this.ClearMeshData();
            if (this.sourceEntityId != Guid.Empty)
            {
                var entity = this.Managers.EntityManager.Find(this.sourceEntityId);
                if (entity != null && entity == this.sourceEntity)
                {
                    this.RefreshMeshData();
                }
                else
                {
                    this.SourceEntity = entity;
                }
            }
        }

        /// <summary>
        /// Clear Mesh Data
        /// </summary>
        private void ClearMeshData()
        {
            // The manager is only set once attached, so nothing is released before that. The event
            // handler and the manager's entity source are released together with the data.
            if (this.IsAttached && this.sourceEntity != null)
            {
                this.sourceEntity.AttachableStateChanged -= this.OnSourceStateChanged;
                this.particlesManager.RemoveEntitySource(this.sourceEntity);
                this.entityMeshData = null;
            }
        }

        /// <summary>
        /// Refresh Mesh Data
        /// </summary>
        private void RefreshMeshData()
        {
            // The source entity is only tracked when at least one emitter's shape samples an
            // entity. Otherwise no handler is added and no mesh data is created.
            if (this.sourceEntity != null &&
                this.ParticleSystem != null &&
                this.ParticleSystem.Emitters
                .Where(e => e.ShapeEmitter.NeedsEntitySource)
                .Any())
            {
                this.sourceEntity.AttachableStateChanged += this.OnSourceStateChanged;

                // A source that is not yet attached gets its data later, from
                // OnSourceStateChanged.
                if (this.sourceEntity.IsAttached)
                {
                    this.CreateMeshData();
                }
            }
        }

        private void CreateMeshData()
        {
            // This choice must match CreateEmitterSimulator, so that CPU simulators get CPU mesh
            // data and compute simulators get compute mesh data.
            if (this.forceCPU || !this.particlesManager.IsComputeEnabled)
            {
                this.entityMeshData = this.particlesManager.GetCPUEntitySource(this.sourceEntity);
            }
            else
            {
                this.entityMeshData = this.particlesManager.GetComputeEntitySource(this.sourceEntity);
            }
        }

        /// <summary>
        /// Executed when the source entity state changes
        /// </summary>
        /// <param name="sender">Sender instance</param>
        /// <param name="e">Event args</param>
        private void OnSourceStateChanged(object sender, AttachableObjectState e)
        {
            // This check only creates data when it is missing, so repeated attach notifications do
            // not fetch it again.
            if (this.sourceEntity.IsAttached)
            {
                if (this.ParticleSystem != null && this.entityMeshData == null)
                {
                    this.CreateMeshData();
                }
            }
            else if (this.IsAttached)
            {
                // The state handler stays hooked, so that mesh data is created again on reattach.
                this.particlesManager.RemoveEntitySource(this.sourceEntity);
                this.entityMeshData = null;
            }
        }

        /// <summary>
        /// Executes when the component is detached.
        /// </summary>
        protected override void OnDetached()
        {
            base.OnDetached();

            // After base detach, the simulators are released and the asset's handlers removed. The
            // asset link itself is kept, so attaching again rebuilds from it.
            this.ClearParticleSystem();
        }

        /// <summary>
        /// Executes when the component is destroying.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.particleSystemLink?.Unregister(this);
        }

        /// <summary>
        /// Refresh ParticleSystem
        /// </summary>
        public void RefreshParticleSystem()
        {
            // With no asset, the existing emitters are left as they are.
            if (this.particleSystemLink.Value == null)
            {
                return;
            }

            // Clear does not uninitialize the simulators. Callers that replace simulators that are
            // still live call ClearParticleSystem first.
            this.emitters.Clear();
            foreach (var emitter in this.particleSystemLink.Value.Emitters)
            {
                var emitterSimulator = this.CreateEmitterSimulator(emitter);
                this.emitters.Add(emitterSimulator);

                // Each simulator is initialized just after it is created. The render manager is
                // passed as null when it is not a RenderManager.
                emitterSimulator.Initialize(this.particlesManager, this.Managers.RenderManager as RenderManager, this.assets);
            }

            if (this.EmitAutomatically)
            {
                this.StartEmitting();
            }

            // These handlers are removed in ClearParticleSystem. Calling refresh again without
            // clearing first would add them twice.
            this.ParticleSystem.EmitterAdded += this.OnEmitterAdded;
            this.ParticleSystem.EmitterRemoved += this.OnEmitterRemoved;

            // Entity Path
            this.RefreshMeshData();

            // Raised last, so that listeners such as ParticlesRenderer see the complete emitter
            // list.
            this.ParticleSystemUpdated?.Invoke(this, this.ParticleSystem);
        }

        private EmitterSimulator CreateEmitterSimulator(ParticlesEmitter emitterAsset)
        {
            if (this.particlesManager.IsComputeEnabled && !this.forceCPU)
            {
                return new ComputeEmitterSimulator(this, emitterAsset);
            }
            else
            {
                return new CPUEmitterSimulator(this, emitterAsset);
            }
        }

        /// <summary>
        /// Clear ParticleSystem.
        /// </summary>
        private void ClearParticleSystem()
        {
            if (this.ParticleSystem != null)
            {
                this.ParticleSystem.EmitterAdded -= this.OnEmitterAdded;
                this.ParticleSystem.EmitterRemoved -= this.OnEmitterRemoved;
            }

            foreach (var emitter in this.emitters)
            {
                emitter.BaseUnitialize();
            }

            this.emitters.Clear();

            // The shared entity data is cleared through its own call here. ClearMeshData instead
            // goes through the manager.
            this.entityMeshData?.ClearEntity();
            this.entityMeshData = null;
        }

        /// <summary>
        /// Executed when a new emitter is added.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnEmitterAdded(object sender, ParticlesEmitter e)
        {
            // Any change to the emitter list rebuilds all simulators, and this restarts particles
            // on the emitters that did not change.
            this.ClearParticleSystem();
            this.RefreshParticleSystem();
        }

        /// <summary>
        /// Executed when a new emitter is removed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void OnEmitterRemoved(object sender, ParticlesEmitter e)
        {
            this.ClearParticleSystem();
            this.RefreshParticleSystem();
        }
    }
}
