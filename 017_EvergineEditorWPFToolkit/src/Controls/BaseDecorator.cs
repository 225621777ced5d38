using System.Windows;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    /// <summary>
    /// Decorator whose Child is the T it decorates. Subclasses hook the child through
    /// OnDecoratedUIElementChanged when it is set or replaced.
    /// </summary>
    public abstract class BaseDecorator<T> : Decorator
        where T : UIElement
    {
        private T decoratedUIElement;

        /// <summary>
        /// Gets the decorated element, or null while Child is not a T.
        /// </summary>
        public T DecoratedUIElement => this.decoratedUIElement;

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            var oldElement = this.decoratedUIElement;
            this.decoratedUIElement = this.Child as T;
            if (oldElement != this.decoratedUIElement)
            {
                this.OnDecoratedUIElementChanged(oldElement, this.decoratedUIElement);
            }
        }

        protected virtual void OnDecoratedUIElementChanged(T oldElement, T newElement)
        {
        }
    }
}
