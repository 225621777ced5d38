/*
 * Code-behind for a user control that loads its XAML and reroutes mouse-wheel input from its items
 * list through RaiseEventFromParent.
 */
namespace Evergine.Editor.WPF.Dialogs
{
    using System.Windows.Controls;
    using System.Windows.Input;
    using Evergine.Editor.WPF.Toolkit.Extensions;

    public partial class UserConfirmationForSuggestionsControl : UserControl
    {
        public UserConfirmationForSuggestionsControl()
        {
            this.InitializeComponent();
        }

        private void ItemsControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marking the event handled stops the items control from processing the wheel itself.
            e.Handled = true;
            this.RaiseEventFromParent(sender, MouseWheelEvent, e);
        }
    }
}
