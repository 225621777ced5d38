/*
 * Opens a FrameworkElement's context menu with a left press instead of a right click. The preview
 * left-down handler copies the element's DataContext to the menu when the menu has none, waits 50
 * ms, opens the menu and marks the event handled, while right-button up is marked handled. The
 * Opened and Closed handlers, and the forced PlacementTarget, are wired only if the menu is
 * already set when the behavior attaches. With ForceFocusLost, the element is non-focusable and
 * its focus scope has no focused element while the menu is open; Focusable is restored on close.
 */
using Microsoft.Xaml.Behaviors;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Evergine.Editor.WPF.Toolkit.Behaviors
{
    public class OpenContextMenuWithLeftButtonBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Focusable value saved when the menu opens and written back when it closes.
        /// </summary>
        private bool focusable;

        /// <summary>
        /// Gets or sets a value indicating whether the set the associated object focusable to false when the
        /// associated object context menu is open. It avoids lost focus when the context menu is opened.
        /// </summary>
        public bool ForceFocusLost
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the context menu PlacementTarget is forced to the associated object.
        /// </summary>
        public bool ForceContextMenuPlacementTarget
        {
            get; set;
        }

        /// <summary>
        /// A menu assigned after attach still opens from a left press, but without the focus
        /// handling or the PlacementTarget setting.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseRightButtonUp += this.OnMouseRightButtonUp;
            this.AssociatedObject.PreviewMouseLeftButtonDown += this.PreviewMouseLeftButtonDown;

            if (this.AssociatedObject.ContextMenu != null)
            {
                this.AssociatedObject.ContextMenu.Opened += this.ContextMenu_Open;
                this.AssociatedObject.ContextMenu.Closed += this.ContextMenu_Closed;

                if (this.ForceContextMenuPlacementTarget)
                {
                    this.AssociatedObject.ContextMenu.PlacementTarget = this.AssociatedObject;
                }
            }
        }

        /// <summary>
        /// Mirrors OnAttached, and resets PlacementTarget to null when it was forced.
        /// </summary>
        protected override void OnDetaching()
        {
            this.AssociatedObject.MouseRightButtonUp -= this.OnMouseRightButtonUp;
            this.AssociatedObject.PreviewMouseLeftButtonDown -= this.PreviewMouseLeftButtonDown;

            if (this.AssociatedObject.ContextMenu != null)
            {
                this.AssociatedObject.ContextMenu.Opened -= this.ContextMenu_Open;
                this.AssociatedObject.ContextMenu.Closed -= this.ContextMenu_Closed;

                if (this.ForceContextMenuPlacementTarget)
                {
                    this.AssociatedObject.ContextMenu.PlacementTarget = null;
                }
            }

            base.OnDetaching();
        }

        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Disable right button up to bind the menu with ToggleButton
            e.Handled = true;
        }

        /// <summary>
        /// The DataContext is copied only when the menu has none, so a context set on the menu
        /// itself is kept.
        /// </summary>
        private async void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.AssociatedObject.ContextMenu == null)
            {
                return;
            }

            if (this.AssociatedObject.ContextMenu.DataContext == null)
            {
                this.AssociatedObject.ContextMenu.DataContext = this.AssociatedObject.DataContext;
            }

            await Task.Delay(50);
            this.AssociatedObject.ContextMenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Remembers Focusable, makes the element non-focusable and clears the focused element of
        /// its focus scope.
        /// </summary>
        private void ContextMenu_Open(object sender, RoutedEventArgs e)
        {
            if (this.ForceFocusLost)
            {
                this.focusable = this.AssociatedObject.Focusable;
                this.AssociatedObject.Focusable = false;
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this.AssociatedObject), null);
            }
        }

        /// <summary>
        /// Clears focus again, then restores the saved Focusable. If Opened never ran with
        /// ForceFocusLost, the saved value is the field default, false.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (this.ForceFocusLost)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this.AssociatedObject), null);
                this.AssociatedObject.Focusable = this.focusable;
            }
        }
    }
}
