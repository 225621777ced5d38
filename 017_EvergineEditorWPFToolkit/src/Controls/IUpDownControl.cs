/*
 * Declares members that shared code can use to drive an up/down text control: its inner text box,
 * number style, wheel and drag keys, and its base formatting and step calls.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    public interface IUpDownControl
    {
        bool UserInput { get; set; }
        NumberStyles NumberStyle { get; }
        Key[] MouseWheelKeys { get; set; }
        Key[] MouseDraggingKeys { get; set; }
        bool IsMouseDragEnabled { get; set; }
        TextBox GetInnerTextBox();
        void InvokeBaseFormatText(string text, bool formatNumber = true);
        void InvokeBaseOnIncrease();
        void InvokeBaseOnDecrease();
    }

    /// <summary>
    /// Adds a typed read-only Value to the untyped members above.
    /// </summary>
    public interface IUpDownControl<T> : IUpDownControl
    {
        /// <summary>
        /// Gets the current value.
        /// </summary>
        T Value { get; }
    }
}
