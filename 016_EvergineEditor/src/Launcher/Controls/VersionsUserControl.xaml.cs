/*
 * Shapes and filters the shared "VersionsCollection" CollectionViewSource resource from UI events.
 * The group toggle switches grouping between Source and Installed, each with its own sort; the
 * source selector refreshes the view so the Filter handler re-runs; and selection changes drop
 * installed versions from the multi-select list.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Evergine.Editor.Launcher.ViewModels;

namespace Evergine.Editor.Launcher.Controls
{
    /// <summary>
    /// Interaction logic for VersionsUserControl.xaml
    /// </summary>
    public partial class VersionsUserControl
    {
        public VersionsUserControl()
        {
            this.InitializeComponent();
        }

        private void GroupByRepButton_Checked(object sender, RoutedEventArgs e) => this.SetVersionsCollectionGroupBy("Source", new SortDescription("Version", ListSortDirection.Descending));

        /// <summary>
        /// Groups by install state, installed first, newest version first within each group.
        /// </summary>
        private void GroupByRepButton_Unchecked(object sender, RoutedEventArgs e) => this.SetVersionsCollectionGroupBy("Installed", new SortDescription("Installed", ListSortDirection.Descending), new SortDescription("Version", ListSortDirection.Descending));

        private void SetVersionsCollectionGroupBy(string propertyName, params SortDescription[] sortDescriptions)
        {
            var collection = (CollectionViewSource)this.TryFindResource("VersionsCollection");
            // DeferRefresh batches the clears and adds into one view rebuild when disposed.
            using (collection.DeferRefresh())
            {
                collection.GroupDescriptions.Clear();
                collection.GroupDescriptions.Add(new PropertyGroupDescription(propertyName));

                collection.SortDescriptions.Clear();
                foreach (var sortDescription in sortDescriptions)
                {
                    collection.SortDescriptions.Add(sortDescription);
                }
            }
        }

        private void FilterSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CollectionViewSource collection = (CollectionViewSource)this.TryFindResource("VersionsCollection");
            // Refresh re-runs CollectionViewSource_Filter on every item; View may be null before a
            // view exists.
            collection.View?.Refresh();
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // No selection, or the DummySource placeholder, disables filtering so every item is
            // accepted.
            if (this.FilterSource.SelectedItem is null || this.FilterSource.SelectedItem is VersionsViewModel.DummySource)
            {
                e.Accepted = true;
                return;
            }

            if (e.Item is VersionViewModel version)
            {
                // Items with a null Source are rejected whenever a real source is selected.
                e.Accepted = version.Source?.Equals(this.FilterSource.SelectedItem) ?? false;
            }
        }

        /// <summary>
        /// Marking the request handled keeps the list from scrolling to an item that asks to be
        /// brought into view.
        /// </summary>
        private void ListBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) => e.Handled = true;

        private void VersionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is Evergine.Editor.WPF.Toolkit.Controls.MultiSelectListView multi)
            {
                var selectedItems = multi.SelectedItems.Cast<VersionViewModel>().ToList();
                // Installed versions are stripped from the selection, e.g. picking three versions
                // with one installed leaves two selected.
                if (selectedItems.Where(version => version.Installed).Any())
                {
                    selectedItems = selectedItems.Where(version => !version.Installed).ToList();
                    multi.SelectedItemsList = selectedItems;
                }
            }
        }
    }
}
