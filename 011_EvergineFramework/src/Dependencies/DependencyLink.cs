using System;
using Evergine.Common.Dependencies;

namespace Evergine.Framework.Dependencies
{
    /// <summary>
    /// DependencyLink
    /// </summary>
    public class DependencyLink : Common.IDependencyLink
    {
        /// <summary>
        /// The source
        /// </summary>
        public readonly DependencyObject Source;

        /// <summary>
        /// The target
        /// </summary>
        public readonly DependencyObject Target;

        /// <summary>
        /// The resolver
        /// </summary>
        public readonly Resolver Resolver;

        /// <summary>
        /// Gets the dependency link type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public DependencyLinkTypes Type => DependencyLinkTypes.AttachableObject;

        /// <summary>
        /// Gets the name of the member.
        /// </summary>
        /// <value>
        /// The name of the member.
        /// </value>
        public string MemberName => this.Resolver.ValueAccessor.MemberName;

        /// <summary>
        /// Gets a value indicating whether this instance is required.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is required; otherwise, <c>false</c>.
        /// </value>
        public bool IsRequired => this.Resolver.BindAttribute.IsRequired;

        /// <summary>
        /// Initializes a new instance of the <see cref="DependencyLink" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="resolver">The resolver.</param>
        public DependencyLink(DependencyObject source, DependencyObject target, Resolver resolver)
        {
            this.Source = source;
            this.Target = target;
            this.Resolver = resolver;
        }

        /// <summary>
        /// Registers a dependency link on source and target objects.
        /// </summary>
        public void Register()
        {
            // The same link object is added to both ends so either side can find it. Unregister
            // removes it only from the end that did not call.
            this.Source.Dependencies.Value.Add(this);
            this.Target.Dependencies.Value.Add(this);
        }

        /// <summary>
        /// Unregisters a dependency link on source and target objects.
        /// </summary>
        /// <param name="caller">The object that calls to unregister method.</param>
        public void Unregister(Common.IDependencyObject caller)
        {
            // Reference comparison decides which side is going away. When the target calls, the
            // link leaves the source's list; any other caller takes it from the target's list.
            bool isTargetCaller = Object.ReferenceEquals(caller, this.Target);
            if (isTargetCaller)
            {
                this.Source.Dependencies.Value.Remove(this);
            }
            else
            {
                this.Target.Dependencies.Value.Remove(this);
            }

            // The bound member on the source is cleared in both cases. isTargetCaller is passed as
            // checkRequired, so only a vanishing target can mark a required dependency broken.
            this.Resolver.Delete(this.Source, this.Target, isTargetCaller);
            // Raised after Delete, so handlers observe the member as Delete left it.
            this.Source.FireOnDependencyRemoved(this.MemberName, this.Target);
        }
    }
}
