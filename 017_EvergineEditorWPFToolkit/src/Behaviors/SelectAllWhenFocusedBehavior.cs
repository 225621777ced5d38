/*
 * Selects all the text of an ExtendedTextBox when it gets focus. If the box is already focused at
 * attach, this runs at once and no handler is subscribed; otherwise every GotFocus runs it.
 * HandleFocusAsync waits 50 ms, then selects all and focuses the box again. With FirstTimeOnly,
 * the GotFocus handler unsubscribes itself the first time it runs.
 */
using Evergine.Editor.WPF.Toolkit.Controls;
using Microsoft.Xaml.Behaviors;
using System.Threading.Tasks;
using System.Windows;

namespace Evergine.Editor.WPF.Toolkit.Behaviors
{
    public class SelectAllWhenFocusedBehavior : Behavior<ExtendedTextBox>
    {
        public static readonly DependencyProperty FirstTimeOnlyProperty =
            DependencyProperty.Register("FirstTimeOnly", typeof(bool), typeof(SelectAllWhenFocusedBehavior), new UIPropertyMetadata(false));

        public bool FirstTimeOnly
        {
            get
            {
                return (bool)GetValue(FirstTimeOnlyProperty);
            }

            set
            {
                SetValue(FirstTimeOnlyProperty, value);
            }
        }

        /// <summary>
        /// In the already-focused branch GotFocus is never subscribed, so later focus events never
        /// reselect, whatever FirstTimeOnly says.
        /// </summary>
        protected override async void OnAttached()
        {
            base.OnAttached();

            if (this.AssociatedObject != null)
            {
                if (this.AssociatedObject.IsFocused)
                {
                    await this.HandleFocusAsync();
                }
                else
                {
                    this.AssociatedObject.GotFocus += this.OnGotFocus;
                }
            }
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so this also covers the
        /// already-focused case.
        /// </summary>
        protected override void OnDetaching()
        {
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.GotFocus -= this.OnGotFocus;
            }

            base.OnDetaching();
        }

        private async void OnGotFocus(object sender, RoutedEventArgs e)
        {
            await this.HandleFocusAsync();
        }

        /// <summary>
        /// Unsubscribes before the wait, so a second GotFocus during the 50 ms no longer reaches
        /// this method.
        /// </summary>
        private async Task HandleFocusAsync()
        {
            if (this.FirstTimeOnly)
            {
                this.AssociatedObject.GotFocus -= this.OnGotFocus;
            }

            await Task.Delay(50);

            this.AssociatedObject.SelectAll();
            this.AssociatedObject.Focus();
        }
    }
}
