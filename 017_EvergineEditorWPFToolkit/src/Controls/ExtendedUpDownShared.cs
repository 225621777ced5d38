using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    /// <summary>
    /// Logic shared by the Extended up/down boxes: Left/Right caret handling in the inner text box,
    /// wheel steps only while one of MouseWheelKeys is held and mouse drag only while one of
    /// MouseDraggingKeys is held (an empty list allows them always), and no reformatting of the
    /// text while the user is typing in it.
    /// </summary>
    internal class ExtendedUpDownShared<T>
    {
        private readonly IUpDownControl<T> control;
        private readonly TextBox textBox;
        private bool wheelStepPending;
        private bool wheelStepAllowed;

        public ExtendedUpDownShared(IUpDownControl<T> control)
        {
            this.control = control;
            this.textBox = control.GetInnerTextBox();
            if (this.textBox != null)
            {
                new UpDownSelectionHelper(this.textBox);
            }

            if (control is UIElement element)
            {
                element.PreviewMouseWheel += this.OnPreviewMouseWheel;
                element.AddHandler(UIElement.MouseWheelEvent, new MouseWheelEventHandler(this.OnMouseWheelDone), true);
                element.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown;
            }
        }

        public void FormatText(string text, bool formatNumber)
        {
            // While the user types, the text is left as typed so the caret does not jump.
            if (this.control.UserInput && this.textBox?.IsKeyboardFocusWithin == true)
            {
                return;
            }

            this.control.InvokeBaseFormatText(text, formatNumber);
        }

        public void OnIncrease()
        {
            if (this.wheelStepPending && !this.wheelStepAllowed)
            {
                return;
            }

            this.control.InvokeBaseOnIncrease();
        }

        public void OnDecrease()
        {
            if (this.wheelStepPending && !this.wheelStepAllowed)
            {
                return;
            }

            this.control.InvokeBaseOnDecrease();
        }

        public void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Leaving the box ends typing, so the next format writes the value again.
            if (e.Property == UIElement.IsKeyboardFocusWithinProperty && !(bool)e.NewValue)
            {
                this.control.UserInput = false;
            }
        }

        private static bool IsAnyKeyDown(Key[] keys)
        {
            return keys == null || keys.Length == 0 || keys.Any(Keyboard.IsKeyDown);
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            this.wheelStepPending = true;
            this.wheelStepAllowed = IsAnyKeyDown(this.control.MouseWheelKeys);
        }

        private void OnMouseWheelDone(object sender, MouseWheelEventArgs e)
        {
            this.wheelStepPending = false;
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.control.IsMouseDragEnabled = IsAnyKeyDown(this.control.MouseDraggingKeys);
        }
    }
}
