using System;

namespace Evergine.Framework.Services
{
    /// <summary>
    /// Base of the application services. A service registered in the application container is
    /// attached (its bindings resolved), activated and started when it is instanced.
    /// </summary>
    public abstract class Service : AttachableObject
    {
        /// <inheritdoc/>
        protected override void OnLoaded()
        {
        }

        /// <inheritdoc/>
        protected override bool OnAttached() => true;

        /// <inheritdoc/>
        protected override void OnActivated()
        {
        }

        /// <inheritdoc/>
        protected override void Start()
        {
        }

        /// <inheritdoc/>
        protected override void OnDeactivated()
        {
        }

        /// <inheritdoc/>
        [Obsolete("Use OnDetached() instead.")]
        protected override void OnDetach()
        {
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
        }

        /// <summary>
        /// Runs the life cycle of a service that has just been instanced.
        /// </summary>
        internal void BaseInitialize()
        {
            if (this.Attach())
            {
                this.Activate();
                this.BaseStart();
            }
        }
    }
}
