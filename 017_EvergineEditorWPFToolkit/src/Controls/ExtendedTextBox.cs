using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    /// <summary>
    /// Text box of the toolkit; SelectAllWhenFocusedBehavior attaches to it.
    /// </summary>
    public class ExtendedTextBox : TextBox
    {
    }
}
