/*
 * Makes sure the scene's managers contain a ParticlesManager and pushes this component's particle
 * limit and noise size to it. On attach it reuses the existing manager or creates and registers a
 * new one. The setters forward changes only while attached. Detaching drops the reference but
 * leaves the manager registered.
 */
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    public class ParticlesSceneComponent : Component
    {
        /// <summary>
        /// Defaults held until attach, when they are pushed to the manager.
        /// </summary>
        private uint particlesLimit = 2790000;
        private int noiseSize = 64;

        private ParticlesManager particleSceneManager;

        /// <summary>
        /// Gets or Sets the particles limit.
        /// </summary>
        public uint ParticlesLimit
        {
            get => this.particlesLimit;

            set
            {
                // Before attach the value is only stored; OnAttached pushes it later.
                if (this.particlesLimit != value)
                {
                    this.particlesLimit = value;
                    if (this.IsAttached)
                    {
                        this.particleSceneManager.ParticlesLimit = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of noise in pixels.
        /// </summary>
        public int NoiseSize
        {
            get => this.noiseSize;

            set
            {
                if (this.noiseSize != value)
                {
                    this.noiseSize = value;
                    if (this.IsAttached)
                    {
                        this.particleSceneManager.NoiseSize = value;
                    }
                }
            }
        }

        protected override bool OnAttached()
        {
            bool attached = base.OnAttached();

            if (attached)
            {
                // The manager is shared, so each attaching component overwrites both settings with
                // its own.
                var manager = this.Managers.FindManager<ParticlesManager>(false);
                if (manager == null)
                {
                    // create manager
                    this.particleSceneManager = new ParticlesManager();
                    this.particleSceneManager.ParticlesLimit = this.particlesLimit;
                    this.particleSceneManager.NoiseSize = this.noiseSize;
                    this.Managers.AddManager(this.particleSceneManager);
                }
                else
                {
                    this.particleSceneManager = manager;
                    this.particleSceneManager.ParticlesLimit = this.particlesLimit;
                    this.particleSceneManager.NoiseSize = this.noiseSize;
                }
            }

            return attached;
        }

        protected override void OnDetached()
        {
            // Only the reference is cleared; the manager stays in the scene's managers.
            this.particleSceneManager = null;
            base.OnDetached();
        }
    }
}
