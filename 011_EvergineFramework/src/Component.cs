using Evergine.Framework.Exceptions;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;

namespace Evergine.Framework
{
    /// <summary>
    /// The inheritor class is able to be added to an Entity
    /// to manage its behaviour or appearance.
    /// </summary>
    public abstract class Component : PrefabInstanceObject
    {
        /// <summary>
        /// Null until Attach sets it and again after Detach, so Owner and Managers return null
        /// while the component is detached.
        /// </summary>
        private Entity owner;

        /// <summary>
        /// The Entity lifecycle Owner.
        /// </summary>
        /// <value>The Entity object.</value>
        public Entity Owner => this.owner;

        /// <summary>
        /// Gets all scene managers.
        /// </summary>
        /// <value>The managers.</value>
        public SceneManagers Managers => this.owner?.Scene?.Managers;

        /// <inheritdoc/>
        protected internal override bool ShouldBeActivated =>
            base.ShouldBeActivated && this.owner?.ShouldBeActivated == true;

        /// <inheritdoc/>
        public virtual Component Clone() => base.MemberwiseClone() as Component;

        /// <summary>
        /// Performs the attach operation.
        /// </summary>
        /// <param name="owner">The owner to attack with this component</param>
        /// <returns>If attached is returned true otherwise false.</returns>
        public bool Attach(Entity owner)
        {
            // The owner is stored before the base Attach runs, so OnAttached overrides can already
            // read Owner and Managers.
            this.owner = owner;
            return this.Attach();
        }

        /// <inheritdoc/>
        internal override void Detach()
        {
            // The base detach runs before the owner is cleared, so any code it calls can still
            // read Owner.
            base.Detach();
            this.owner = null;
        }

        /// <summary>
        /// Fired when loaded.
        /// </summary>
        protected override void OnLoaded()
        {
        }

        /// <summary>
        /// Fired while attached to a <see cref="Entity" />.
        /// </summary>
        /// <returns>If attached is returned true otherwise false.</returns>
        protected override bool OnAttached() => true;

        /// <summary>
        /// Fired when activated.
        /// </summary>
        protected override void OnActivated()
        {
        }

        /// <summary>
        /// Fired when started
        /// </summary>
        protected override void Start()
        {
        }

        /// <summary>
        /// Fired when deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
        }

        /// <summary>
        /// Fired when removed from a <see cref="Entity" />.
        /// </summary>
        protected override void OnDetached()
        {
        }

        /// <summary>
        /// Fired when removed from a <see cref="Entity" />.
        /// </summary>
        [System.Obsolete("Use OnDetached() instead.")]
        protected override void OnDetach()
        {
        }

        /// <summary>
        /// Fired when destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
        }

        /// <summary>
        /// When no ErrorHandler is registered, Resolve returns null and the result is true.
        /// </summary>
        internal bool CaptureComponentException(System.Exception ex) =>
            Application.Current.Container.Resolve<ErrorHandler>()?.CaptureException(new ComponentException(this.Owner, this, ex)) ?? true;

        internal override void RefreshIsEnabled()
        {
            base.RefreshIsEnabled();
            // BaseStart runs here only when the component is activated, still attached, and its
            // owner has already started.
            if (this.IsActivated && this.owner != null && this.owner.IsStarted)
            {
                this.BaseStart();
            }
        }
    }
}
