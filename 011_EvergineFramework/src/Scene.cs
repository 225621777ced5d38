using System;
using System.Linq;
using System.Reflection;
using Evergine.Common;
using Evergine.Framework.Managers;

namespace Evergine.Framework
{
    /// <summary>
    /// A scene: its managers (entities, behaviors, assets, render ...) and the frame loop that
    /// drives them.
    /// </summary>
    public partial class Scene : ILoadable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Scene"/> class.
        /// </summary>
        public Scene()
        {
            this.Managers = new SceneManagers(this);
        }

        /// <summary>
        /// Occurs when the scene is invalidated.
        /// </summary>
        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// Gets or sets the asset id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets the reader version.
        /// </summary>
        public Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Gets the scene managers.
        /// </summary>
        public SceneManagers Managers { get; }

        /// <summary>
        /// Gets a value indicating whether the scene has been initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the scene has started.
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the scene has been disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Initializes the scene: creates its content, adds the default managers, then attaches
        /// and activates every manager (which activates the entities).
        /// </summary>
        public virtual void Initialize()
        {
            if (this.IsInitialized)
            {
                return;
            }

            this.CreateScene();
            this.RegisterManagers();

            var managers = this.Managers.ToArray();
            var attached = managers.Where(m => m.Attach()).ToArray();
            foreach (var manager in attached)
            {
                manager.Activate();
            }

            this.IsInitialized = true;
        }

        /// <summary>
        /// Starts the scene managers and their entities.
        /// </summary>
        public virtual void Start()
        {
            if (!this.IsInitialized)
            {
                this.Initialize();
            }

            foreach (var manager in this.Managers.ToArray())
            {
                manager.BaseStart();
            }

            this.IsStarted = true;
        }

        /// <summary>
        /// Updates the updatable managers (behaviors included), in the order they were added.
        /// </summary>
        /// <param name="gameTime">The time of this frame.</param>
        public virtual void Update(TimeSpan gameTime)
        {
            foreach (var manager in this.Managers.ToArray())
            {
                if (manager is UpdatableSceneManager updatable && updatable.IsActivated)
                {
                    updatable.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Draws the scene: the render manager, then the drawable scene managers.
        /// </summary>
        /// <param name="gameTime">The time of this frame.</param>
        public virtual void Draw(TimeSpan gameTime)
        {
            foreach (var manager in this.Managers.ToArray())
            {
                if (manager.IsActivated)
                {
                    this.DrawManager(manager, gameTime);
                }
            }
        }

        /// <summary>
        /// Invalidates the scene.
        /// </summary>
        /// <param name="newInstance">The new instance.</param>
        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        /// <summary>
        /// Releases unused memory.
        /// </summary>
        public void ReleaseUnusedMemory()
        {
        }

        /// <summary>
        /// Destroys every manager (and so every entity).
        /// </summary>
        public void Dispose()
        {
            if (!this.IsDisposed)
            {
                this.IsDisposed = true;

                // Entities go first, while the render and physics managers they unregister from
                // still exist.
                this.Managers.EntityManager?.Destroy();
                foreach (var manager in Enumerable.Reverse(this.Managers.ToArray()))
                {
                    manager.Destroy();
                }
            }
        }

        /// <summary>
        /// Creates the content of the scene (entities and managers).
        /// </summary>
        protected virtual void CreateScene()
        {
        }

        /// <summary>
        /// Adds the managers every scene has, when missing.
        /// </summary>
        protected virtual void RegisterManagers()
        {
            if (this.Managers.FindManager<BehaviorManager>(false) == null)
            {
                this.Managers.AddManager(new BehaviorManager());
            }

            if (this.Managers.EntityManager == null)
            {
                this.Managers.AddManager(new EntityManager());
            }

            if (this.Managers.AssetSceneManager == null)
            {
                this.Managers.AddManager(new AssetSceneManager());
            }

            this.RegisterRenderManagers();
        }

        /// <summary>
        /// Adds the render managers.
        /// </summary>
        partial void RegisterRenderManagers();

        private void DrawManager(SceneManager manager, TimeSpan gameTime)
        {
            if (manager is DrawableSceneManager drawable)
            {
                drawable.Draw(gameTime);
            }
            else
            {
                this.DrawRenderManager(manager, gameTime);
            }
        }

        /// <summary>
        /// Draws a render manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="gameTime">The time of this frame.</param>
        partial void DrawRenderManager(SceneManager manager, TimeSpan gameTime);
    }
}
