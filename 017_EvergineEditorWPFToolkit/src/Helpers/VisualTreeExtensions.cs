/*
 * Enumerates an element's visual subtree lazily and depth first, giving each child and then all of
 * that child's descendants before moving to its next sibling.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Evergine.Editor.WPF.Toolkit.Helpers
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Visual descendants of the element, depth first, the element itself excluded.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualDescendants(this DependencyObject element)
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                yield return child;
                // There is one nested iterator per tree level. An element without children yields
                // nothing.
                foreach (var descendant in child.GetVisualDescendants())
                {
                    yield return descendant;
                }
            }
        }
    }
}
