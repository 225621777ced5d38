using System;
using System.Linq;
using System.Reflection;
using Evergine.Common.Dependencies;

namespace Evergine.Common
{
    /// <summary>
    /// Links a source object to a loadable target. When the target is invalidated with a new
    /// instance (an asset reload), the link moves to the new instance and calls the update method
    /// on the source with it, followed by the link's parameters.
    /// </summary>
    /// <typeparam name="T">The loadable type.</typeparam>
    public class LoadableDependencyLink<T> : IDependencyLink
        where T : class, ILoadable, IDependencyObject
    {
        private readonly IDependencyObject source;
        private readonly MethodInfo updateMethod;
        private readonly object[] parameters;
        private T target;
        private bool registered;

        public LoadableDependencyLink(IDependencyObject source, T target, MethodInfo updateMethod, object[] parameters)
        {
            this.source = source;
            this.target = target;
            this.updateMethod = updateMethod;
            this.parameters = parameters ?? new object[0];
        }

        public DependencyLinkTypes Type => DependencyLinkTypes.Loadable;

        /// <summary>
        /// Gets or sets the target; setting it moves the link without calling the update method.
        /// </summary>
        public T Value
        {
            get => this.target;
            set => this.SetTarget(value);
        }

        public void Register()
        {
            if (this.registered)
            {
                return;
            }

            this.registered = true;
            this.source.Dependencies.Value.Add(this);
            this.Attach(this.target);
        }

        /// <summary>
        /// Removes the link. Called by the source, it drops the link from both sides; called by
        /// the target (being released), it only detaches the target.
        /// </summary>
        public void Unregister(IDependencyObject caller)
        {
            if (caller != null && caller == this.target && caller != this.source)
            {
                this.Detach(this.target);
                this.target = null;
                return;
            }

            this.Detach(this.target);
            this.source.Dependencies.Value.Remove(this);
            this.registered = false;
        }

        public void SetTarget(T newTarget)
        {
            if (ReferenceEquals(this.target, newTarget))
            {
                return;
            }

            this.Detach(this.target);
            this.target = newTarget;
            if (this.registered)
            {
                this.Attach(newTarget);
            }
        }

        /// <summary>
        /// Gets whether this link joins the same source, method and parameters.
        /// </summary>
        public bool IsTheSameLink(IDependencyObject source, MethodInfo method, object[] parameters)
        {
            return this.source == source
                && this.updateMethod == method
                && this.parameters.SequenceEqual(parameters ?? new object[0]);
        }

        private void Attach(T loadable)
        {
            if (loadable == null)
            {
                return;
            }

            loadable.Dependencies.Value.Add(this);
            loadable.Invalidated += this.OnTargetInvalidated;
        }

        private void Detach(T loadable)
        {
            if (loadable == null)
            {
                return;
            }

            loadable.Invalidated -= this.OnTargetInvalidated;
            if (loadable.Dependencies.IsValueCreated)
            {
                loadable.Dependencies.Value.Remove(this);
            }
        }

        private void OnTargetInvalidated(object sender, ILoadable newInstance)
        {
            var newTarget = newInstance as T;
            this.SetTarget(newTarget);

            if (this.updateMethod != null)
            {
                var arguments = new object[this.parameters.Length + 1];
                arguments[0] = newTarget;
                Array.Copy(this.parameters, 0, arguments, 1, this.parameters.Length);
                this.updateMethod.Invoke(this.updateMethod.IsStatic ? null : this.source, arguments);
            }
        }
    }
}
