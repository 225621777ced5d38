/*
 * Shows the associated element only while the ScrollViewer set in the ScrollViewer property has
 * content below its viewport, and hides it otherwise. Visibility is recomputed on attach and on
 * every ScrollChanged of that viewer. The change callback moves the subscription from the old
 * viewer to the new one, and OnAttached subscribes a viewer set before attach. Hidden keeps the
 * element's layout space.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Behaviors
{
    public class VisibilityByScrollViewerBehavior : Behavior<UIElement>
    {
        public static readonly DependencyProperty ScrollViewerProperty =
            DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer), typeof(VisibilityByScrollViewerBehavior), new PropertyMetadata(null, ScrollViewerChanged));

        public ScrollViewer ScrollViewer
        {
            get
            {
                return (ScrollViewer)GetValue(ScrollViewerProperty);
            }

            set
            {
                SetValue(ScrollViewerProperty, value);
            }
        }

        /// <summary>
        /// The old viewer is always unsubscribed. The new one is subscribed only once attached;
        /// before that, OnAttached handles it, so a viewer is never subscribed twice.
        /// </summary>
        private static void ScrollViewerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (VisibilityByScrollViewerBehavior)d;
            var oldScrollViewer = e.OldValue as ScrollViewer;
            if (oldScrollViewer != null)
            {
                oldScrollViewer.ScrollChanged -= behavior.ScrollChanged;
            }

            if (behavior.AssociatedObject != null)
            {
                var newScrollViewer = e.NewValue as ScrollViewer;
                if (newScrollViewer != null)
                {
                    newScrollViewer.ScrollChanged += behavior.ScrollChanged;
                    behavior.UpdateVisibility();
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            if (this.ScrollViewer != null)
            {
                this.ScrollViewer.ScrollChanged += this.ScrollChanged;
            }

            this.UpdateVisibility();
        }

        /// <summary>
        /// The ScrollViewer property still holds the viewer after base.OnDetaching, so the handler
        /// is removed from the right instance.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (this.ScrollViewer != null)
            {
                this.ScrollViewer.ScrollChanged -= this.ScrollChanged;
            }
        }

        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.UpdateVisibility();
        }

        /// <summary>
        /// Visible while ExtentHeight exceeds VerticalOffset plus ViewportHeight. For example,
        /// extent 500 with viewport 300 at offset 100 gives 500 &gt; 400, so Visible; at offset 200
        /// it gives 500 &gt; 500, false, so Hidden at the bottom.
        /// </summary>
        private void UpdateVisibility()
        {
            if (this.AssociatedObject != null && this.ScrollViewer != null)
            {
                this.AssociatedObject.Visibility = this.ScrollViewer.ExtentHeight > (this.ScrollViewer.VerticalOffset + this.ScrollViewer.ViewportHeight) ?
                                                    Visibility.Visible :
                                                    Visibility.Hidden;
            }
            else
            {
                // Without a ScrollViewer the element is kept hidden.
                this.AssociatedObject.Visibility = Visibility.Hidden;
            }
        }
    }
}
