using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Base of every object with the attach life cycle: load, attach (its bindings are resolved),
    /// activate, start, deactivate, detach and destroy.
    /// </summary>
    public abstract class AttachableObject : DependencyObject
    {
        private AttachableObjectState state;
        private bool isEnabled = true;

        /// <summary>
        /// Occurs when the state changes.
        /// </summary>
        public event EventHandler<AttachableObjectState> AttachableStateChanged;

        /// <summary>
        /// Gets the current state.
        /// </summary>
        public AttachableObjectState State => this.state;

        /// <summary>
        /// Gets a value indicating whether this instance is loaded.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is attached (active or not).
        /// </summary>
        public bool IsAttached => this.state == AttachableObjectState.Deactivated || this.state == AttachableObjectState.Activated;

        /// <summary>
        /// Gets a value indicating whether this instance is activated.
        /// </summary>
        public bool IsActivated => this.state == AttachableObjectState.Activated;

        /// <summary>
        /// Gets a value indicating whether this instance is destroyed.
        /// </summary>
        public bool IsDestroyed => this.state == AttachableObjectState.Destroyed;

        /// <summary>
        /// Gets a value indicating whether this instance has started.
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        public virtual bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    this.RefreshIsEnabled();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance should be active.
        /// </summary>
        protected internal virtual bool ShouldBeActivated => this.isEnabled;

        /// <summary>
        /// Loads this instance (once).
        /// </summary>
        internal void Load()
        {
            if (!this.IsLoaded)
            {
                this.IsLoaded = true;
                this.OnLoaded();
            }
        }

        /// <summary>
        /// Attaches this instance: resolves its bindings and calls OnAttached.
        /// </summary>
        /// <returns>False when a required binding is missing or OnAttached refuses.</returns>
        internal virtual bool Attach()
        {
            if (this.IsDestroyed)
            {
                throw new ObjectDisposedException(this.GetType().Name);
            }

            if (this.IsAttached)
            {
                return true;
            }

            this.Load();

            if (!this.ResolveDependencies() || !this.OnAttached())
            {
                this.UnregisterDependencies();
                return false;
            }

            this.SetState(AttachableObjectState.Deactivated);
            return true;
        }

        /// <summary>
        /// Activates this instance when it is attached and should be active.
        /// </summary>
        internal virtual void Activate()
        {
            if (this.state == AttachableObjectState.Deactivated && this.ShouldBeActivated)
            {
                this.OnActivated();
                this.SetState(AttachableObjectState.Activated);
                this.OnStateActivated();
            }
        }

        /// <summary>
        /// Deactivates this instance.
        /// </summary>
        internal virtual void Deactivate()
        {
            if (this.state == AttachableObjectState.Activated)
            {
                this.OnStateDeactivated();
                this.OnDeactivated();
                this.SetState(AttachableObjectState.Deactivated);
            }
        }

        /// <summary>
        /// Starts this instance the first time it is active.
        /// </summary>
        internal virtual void BaseStart()
        {
            if (this.IsActivated && !this.IsStarted)
            {
                this.IsStarted = true;
                this.Start();
            }
        }

        /// <summary>
        /// Detaches this instance (deactivating it first).
        /// </summary>
        internal virtual void Detach()
        {
            if (this.IsAttached)
            {
                this.Deactivate();
#pragma warning disable CS0618
                this.OnDetach();
#pragma warning restore CS0618
                this.OnDetached();
                this.UnregisterDependencies();
                this.IsStarted = false;
                this.SetState(AttachableObjectState.Detached);
            }
        }

        /// <summary>
        /// Destroys this instance (detaching it first).
        /// </summary>
        public virtual void Destroy()
        {
            if (!this.IsDestroyed)
            {
                this.Detach();
                this.OnDestroy();
                this.SetState(AttachableObjectState.Destroyed);
            }
        }

        /// <summary>
        /// Drives this instance to the given state.
        /// </summary>
        /// <param name="newState">The state.</param>
        /// <param name="notifyParent">Whether the owner is told (used by hierarchies).</param>
        internal virtual void ForceState(AttachableObjectState newState, bool notifyParent)
        {
            switch (newState)
            {
                case AttachableObjectState.Detached:
                    this.Detach();
                    break;
                case AttachableObjectState.Deactivated:
                    if (this.Attach())
                    {
                        this.Deactivate();
                    }

                    break;
                case AttachableObjectState.Activated:
                    if (this.Attach())
                    {
                        this.Activate();
                    }

                    break;
                case AttachableObjectState.Destroyed:
                    this.Destroy();
                    break;
            }
        }

        /// <summary>
        /// Activates or deactivates this instance after its enabled state changed.
        /// </summary>
        internal virtual void RefreshIsEnabled()
        {
            if (this.ShouldBeActivated)
            {
                this.Activate();
            }
            else
            {
                this.Deactivate();
            }
        }

        /// <inheritdoc/>
        internal override void DependencyBroken()
        {
            // A required dependency has gone: this instance can not stay attached.
            this.Detach();
        }

        /// <summary>
        /// Called after the state became Activated (registration with the managers).
        /// </summary>
        internal virtual void OnStateActivated()
        {
        }

        /// <summary>
        /// Called before the state leaves Activated.
        /// </summary>
        internal virtual void OnStateDeactivated()
        {
        }

        private void SetState(AttachableObjectState newState)
        {
            if (this.state != newState)
            {
                this.state = newState;
                this.AttachableStateChanged?.Invoke(this, newState);
            }
        }

        /// <summary>
        /// Called when loaded.
        /// </summary>
        protected virtual void OnLoaded()
        {
        }

        /// <summary>
        /// Called when attached.
        /// </summary>
        /// <returns>False to refuse the attach.</returns>
        protected virtual bool OnAttached() => true;

        /// <summary>
        /// Called when activated.
        /// </summary>
        protected virtual void OnActivated()
        {
        }

        /// <summary>
        /// Called the first time the instance is active.
        /// </summary>
        protected virtual void Start()
        {
        }

        /// <summary>
        /// Called when deactivated.
        /// </summary>
        protected virtual void OnDeactivated()
        {
        }

        /// <summary>
        /// Called when detached.
        /// </summary>
        [Obsolete("Use OnDetached() instead.")]
        protected virtual void OnDetach()
        {
        }

        /// <summary>
        /// Called when detached.
        /// </summary>
        protected virtual void OnDetached()
        {
        }

        /// <summary>
        /// Called when destroyed.
        /// </summary>
        protected virtual void OnDestroy()
        {
        }
    }
}
