using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Evergine.Editor.WPF.Toolkit.Helpers;

namespace Evergine.Editor.WPF.Toolkit.Extensions
{
    public static class VisualExtensions
    {
        /// <summary>
        /// Returns the element itself or its nearest ancestor of type T, walking the visual tree
        /// (the logical tree for non-visual elements); null for a null element or when none is found.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element)
            where T : DependencyObject
        {
            var current = element;
            while (current != null)
            {
                if (current is T found)
                {
                    return found;
                }

                current = current is Visual || current is Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// Raises a copy of the wheel event on the parent of sender (on element when sender has no
        /// parent), so an enclosing scroll viewer receives the wheel that an inner list handled.
        /// </summary>
        public static void RaiseEventFromParent(this UIElement element, object sender, RoutedEvent routedEvent, MouseWheelEventArgs e)
        {
            var parent = (sender is DependencyObject child ? VisualTreeHelper.GetParent(child) as UIElement : null) ?? element;
            var args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = routedEvent,
                Source = sender,
            };

            parent.RaiseEvent(args);
        }

        /// <summary>
        /// Height of the presenter holding the item's children, 0 when the template has none.
        /// </summary>
        public static double GetItemsPresenterHeight(this TreeViewItem item)
        {
            var presenter = item.GetVisualDescendants().OfType<ItemsPresenter>().FirstOrDefault();
            return presenter?.ActualHeight ?? 0;
        }
    }
}
