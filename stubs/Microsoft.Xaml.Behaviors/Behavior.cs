// working replacement: attachable behaviors (Behavior, Behavior<T>) for the toolkit's behaviors.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Attaches to one DependencyObject through Interaction.Behaviors and gets OnAttached/OnDetaching.
    /// </summary>
    public abstract class Behavior : Animatable, IAttachedObject
    {
        /// <summary>
        /// The type stays private here, while the library also exposes it to subclasses as the
        /// protected AssociatedType property.
        /// </summary>
        private readonly Type associatedType;

        protected Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == this.AssociatedObject)
            {
                return;
            }

            if (this.AssociatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }

            if (dependencyObject != null && !this.associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{this.GetType().Name} can only be attached to {this.associatedType.Name}.");
            }

            this.WritePreamble();
            this.AssociatedObject = dependencyObject;
            this.WritePostscript();
            this.OnAttached();
        }

        public void Detach()
        {
            this.OnDetaching();
            this.WritePreamble();
            this.AssociatedObject = null;
            this.WritePostscript();
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(this.GetType());
        }
    }

    /// <summary>
    /// Behavior typed on the element it attaches to.
    /// </summary>
    public abstract class Behavior<T> : Behavior
        where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
