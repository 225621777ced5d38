using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    /// <summary>
    /// Tree view that keeps the data items of its selection in SelectedItems.
    /// </summary>
    public class ExtendedTreeView : TreeView
    {
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Makes the container's item the only selected one.
        /// </summary>
        public void SetSelectedItem(TreeViewItem treeItem)
        {
            this.SelectedItems.Clear();
            this.SelectedItems.Add(treeItem.DataContext);
            treeItem.IsSelected = true;
        }
    }
}
