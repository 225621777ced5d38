/*
 * Makes menu items behave like radio buttons: checking an item unchecks every other live item with
 * the same Group string. Membership lives in a static map from group name to weak references. Both
 * the CLR setter and the dependency-property callback update it. Items are listed per group, not
 * per menu, so equal group names in separate menus still affect each other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    public class ExtendedMenuItem : MenuItem
    {
        /// <summary>
        /// The map is static and shared by every instance, and holds its items weakly. An item stays
        /// listed under its group until its Group changes or it is collected.
        /// </summary>
        private static Dictionary<string, List<WeakReference<ExtendedMenuItem>>> itemsMap = null;

        public static readonly DependencyProperty GroupProperty = DependencyProperty.Register(
            "Group",
            typeof(string),
            typeof(ExtendedMenuItem),
            new PropertyMetadata(null, GroupPropertyChanged));

        public string Group
        {
            get => (string)this.GetValue(GroupProperty);
            set
            {
                this.UpdateGroup(this.Group, value);
                this.SetValue(GroupProperty, value);
            }
        }

        static ExtendedMenuItem()
        {
            itemsMap = new Dictionary<string, List<WeakReference<ExtendedMenuItem>>>();
        }

        private void UpdateGroup(string oldValue, string newValue)
        {
            // A null or empty old group has no list to clean up.
            if (!string.IsNullOrEmpty(oldValue))
            {
                if (itemsMap.ContainsKey(oldValue))
                {
                    // Removes this item, and any references whose items have been collected, from
                    // the old group.
                    itemsMap[oldValue].RemoveAll(r => !r.TryGetTarget(out var item) || item == this);
                }
            }

            // A null group leaves the item in no group. An empty string is still registered as a
            // key.
            if (newValue == null)
            {
                return;
            }

            if (!itemsMap.ContainsKey(newValue))
            {
                itemsMap.Add(newValue, new List<WeakReference<ExtendedMenuItem>>());
            }

            // Drops references to collected items before adding this one, so the list does not
            // keep growing with dead entries.
            itemsMap[newValue].RemoveAll(r => !r.TryGetTarget(out _));
            itemsMap[newValue].Add(new WeakReference<ExtendedMenuItem>(this));
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);

            // Only checking acts on the group; unchecking does nothing. Setting another item's
            // IsChecked to false raises its Unchecked path rather than OnChecked, so this loop
            // does not recurse.
            if (this.IsChecked && this.Group != null && itemsMap.TryGetValue(this.Group, out var groupItems))
            {
                foreach (var reference in groupItems)
                {
                    // Skips collected items and this item itself.
                    if (reference.TryGetTarget(out var item) && item != this)
                    {
                        item.IsChecked = false;
                    }
                }
            }
        }

        private static void GroupPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var extendedMenuItem = d as ExtendedMenuItem;
            // Runs for every change of the property value, including XAML, bindings and direct
            // SetValue calls, which bypass the CLR setter.
            extendedMenuItem.UpdateGroup(e.OldValue as string, e.NewValue as string);
        }
    }
}
