using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evergine.Framework.Managers;

namespace Evergine.Framework
{
    /// <summary>
    /// The scene managers of a scene, in the order they were added (which is the update order).
    /// </summary>
    public partial class SceneManagers : IEnumerable<SceneManager>
    {
        private readonly List<SceneManager> managers = new List<SceneManager>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SceneManagers"/> class.
        /// </summary>
        /// <param name="scene">The scene.</param>
        public SceneManagers(Scene scene)
        {
            this.Scene = scene;
        }

        /// <summary>
        /// Gets the scene.
        /// </summary>
        public Scene Scene { get; }

        /// <summary>
        /// Gets the entity manager.
        /// </summary>
        public EntityManager EntityManager => this.FindManager<EntityManager>(false);

        /// <summary>
        /// Gets the asset scene manager.
        /// </summary>
        public AssetSceneManager AssetSceneManager => this.FindManager<AssetSceneManager>(false);

        /// <summary>
        /// Gets the behavior manager.
        /// </summary>
        internal BehaviorManager BehaviorManager => this.FindManager<BehaviorManager>(false);

        /// <summary>
        /// Adds a manager; in a running scene it is attached, activated and started at once.
        /// </summary>
        /// <param name="manager">The manager.</param>
        public void AddManager(SceneManager manager)
        {
            _ = manager ?? throw new ArgumentNullException(nameof(manager));

            if (this.managers.Contains(manager))
            {
                return;
            }

            manager.Managers = this;
            this.managers.Add(manager);

            if (this.Scene?.IsInitialized == true && manager.Attach())
            {
                manager.Activate();
                if (this.Scene.IsStarted)
                {
                    manager.BaseStart();
                }
            }
        }

        /// <summary>
        /// Adds a manager.
        /// </summary>
        /// <typeparam name="T">The manager type.</typeparam>
        /// <param name="manager">The manager.</param>
        public void AddManager<T>(T manager)
            where T : SceneManager
        {
            this.AddManager((SceneManager)manager);
        }

        /// <summary>
        /// Removes and destroys a manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        public void RemoveManager(SceneManager manager)
        {
            if (this.managers.Remove(manager))
            {
                manager.Destroy();
                manager.Managers = null;
            }
        }

        /// <summary>
        /// Finds a manager of a type (or derived from it).
        /// </summary>
        /// <typeparam name="T">The manager type.</typeparam>
        /// <param name="throwException">Whether a missing manager throws.</param>
        /// <returns>The manager, or null.</returns>
        public T FindManager<T>(bool throwException = true)
            where T : SceneManager
        {
            var manager = (T)this.FindManager(typeof(T), false);
            if (manager == null && throwException)
            {
                throw new InvalidOperationException($"The scene has no manager of type {typeof(T).Name}.");
            }

            return manager;
        }

        /// <summary>
        /// Finds a manager of a type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="isExactType">False to accept derived types.</param>
        /// <returns>The manager, or null.</returns>
        public SceneManager FindManager(Type type, bool isExactType)
        {
            return this.managers.FirstOrDefault(m => m.GetType() == type)
                ?? (isExactType ? null : this.managers.FirstOrDefault(m => type.IsAssignableFrom(m.GetType())));
        }

        /// <inheritdoc/>
        public IEnumerator<SceneManager> GetEnumerator() => this.managers.GetEnumerator();

        /// <inheritdoc/>
        IEnumerator IEnumerable.GetEnumerator() => this.managers.GetEnumerator();

        /// <summary>
        /// Gets a copy of the managers, safe to iterate while managers are added.
        /// </summary>
        /// <returns>The managers.</returns>
        internal SceneManager[] ToArray() => this.managers.ToArray();
    }
}
