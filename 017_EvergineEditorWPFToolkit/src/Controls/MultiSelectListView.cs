/*
 * A ListView that exposes its selection as SelectedItemsList, an IList property that binds two-way
 * by default. Each selection change writes the control's SelectedItems collection to the property.
 * A new value arriving through the property is passed to SetSelectedItems, so the control selects
 * those items.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    public class MultiSelectListView : ListView
    {
        public static readonly DependencyProperty SelectedItemsListProperty =
            DependencyProperty.Register(
                nameof(SelectedItemsList),
                typeof(IList),
                typeof(MultiSelectListView),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    SelectedItemsListChanged));

        public IList SelectedItemsList
        {
            get
            {
                return (IList)this.GetValue(SelectedItemsListProperty);
            }

            set
            {
                this.SetValue(SelectedItemsListProperty, value);
            }
        }

        private static void SelectedItemsListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is MultiSelectListView control)
            {
                control.SetSelectedItems((IEnumerable)control.SelectedItemsList);
            }
        }

        /// <inheritdoc />
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // The control's own SelectedItems collection object is assigned, not a copy of its
            // items.
            this.SelectedItemsList = this.SelectedItems;
        }
    }
}
