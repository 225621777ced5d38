/*
 * Selects the TreeViewItem under the pointer when the right button is pressed in a TreeView. For
 * an ExtendedTreeView, the current multi-selection is kept when the item's data is already in
 * SelectedItems; otherwise SetSelectedItem is called. A plain TreeView just sets IsSelected. The
 * event is not marked handled, so it keeps routing.
 */
using Evergine.Editor.WPF.Toolkit.Controls;
using Evergine.Editor.WPF.Toolkit.Extensions;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evergine.Editor.WPF.Toolkit.Behaviors
{
    public class SelectItemWithRightButtonClickBehavior : Behavior<TreeView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.PreviewMouseRightButtonDown += this.PreviewMouseRightButtonDown;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.PreviewMouseRightButtonDown -= this.PreviewMouseRightButtonDown;
            base.OnDetaching();
        }

        private void PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var tree = (TreeView)sender;
            var position = e.GetPosition(tree);
            // A hit that is not a UIElement ends the handler without selecting.
            if (!(tree.InputHitTest(position) is UIElement uiElement))
            {
                return;
            }

            var treeItem = uiElement.FindAncestor<TreeViewItem>();

            // No TreeViewItem was found for the hit element, so nothing is selected.
            if (treeItem is null)
            {
                return;
            }

            if (tree is ExtendedTreeView myTree)
            {
                // The comparison with true treats a null SelectedItems like a missing item, so the
                // selection is replaced. Right-clicking inside an existing multi-selection leaves
                // it intact.
                if (myTree.SelectedItems?.Contains(treeItem.DataContext) != true)
                {
                    myTree.SetSelectedItem(treeItem);
                }
            }
            else
            {
                treeItem.IsSelected = true;
            }
        }
    }
}
