/*
 * Builds a drag ghost for a TreeView item: a transparent Canvas holding a ContentPresenter that
 * renders the given template at the item's width, which the base adorner shows through the Visual
 * override.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Evergine.Editor.WPF.Toolkit.Extensions;

namespace Evergine.Editor.WPF.Toolkit.Controls.DragAndDrop
{
    public class ExtendedTreeViewMultipleGhostAdorner : BaseDragDropAdorner<TreeView>
    {
        private Canvas canvas;
        private ContentPresenter content;

        public ExtendedTreeViewMultipleGhostAdorner(
            TreeViewItem item,
            DataTemplate template,
            TreeView adornedElement) : base(adornedElement)
        {
            // Canvas height is the item's height minus its items presenter height; an item 120
            // tall with a presenter of 100 gives a 20-high ghost.
            var differenceHeight = item.ActualHeight - item.GetItemsPresenterHeight();
            this.canvas = new Canvas()
            {
                Background = new SolidColorBrush(Colors.Transparent),
            };

            this.content = new ContentPresenter()
            {
                ContentTemplate = template,
                Width = item.ActualWidth,
                Height = item.Height,
            };

            this.canvas.Children.Add(this.content);
            this.canvas.Height = differenceHeight;
            this.canvas.Width = item.ActualWidth;
        }

        public override void Destroy()
        {
            base.Destroy();
            // After this, Visual returns null.
            this.canvas = null;
        }

        protected override Visual Visual => this.canvas;
    }
}
