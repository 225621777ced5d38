using System;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// Base class for all managers. A manager is a object within a scene that is part of the scene.
    /// </summary>
    public abstract class SceneManager : AttachableObject
    {
        /// <summary>
        /// Gets the SceneManagers
        /// </summary>
        public SceneManagers Managers
        {
            get; internal set;
        }

        /// <summary>
        /// Gets the Scene
        /// </summary>
        public Scene Scene
        {
            get
            {
                // Before the manager is added to a SceneManagers collection this returns null
                // rather than throwing.
                return this.Managers?.Scene;
            }
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        protected override void OnLoaded()
        {
        }

        /// <summary>
        /// Called when [attached].
        /// </summary>
        /// <returns></returns>
        protected override bool OnAttached()
        {
            // The base attach always succeeds. Derived managers call it last so that it reports
            // the final result.
            return true;
        }

        /// <summary>
        /// Called when [activated].
        /// </summary>
        protected override void OnActivated()
        {
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// Called when [deactivated].
        /// </summary>
        protected override void OnDeactivated()
        {
        }

        /// <summary>
        /// Called when [detached].
        /// </summary>
        [Obsolete("Use OnDetached() instead.")]
        protected override void OnDetach()
        {
        }

        /// <summary>
        /// Called when [detached].
        /// </summary>
        protected override void OnDetached()
        {
        }

        /// <summary>
        /// Called when the attachable object is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
        }
    }
}
