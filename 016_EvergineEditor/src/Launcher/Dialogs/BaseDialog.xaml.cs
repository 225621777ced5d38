using System.Windows;
using System.Windows.Input;
using Evergine.Editor.WPF.Toolkit.Helpers;

namespace Evergine.Editor.Launcher.Dialogs
{
    /// <summary>
    /// Modal window hosting a dialog view model (its DataContext), shown through the view of that
    /// view model's type.
    /// </summary>
    public partial class BaseDialog : Window
    {
        public BaseDialog()
        {
            WindowWorkarounds.Apply(this);
            this.InitializeComponent();
            App.Current.ApplyTheme(this);
        }

        /// <summary>
        /// Shows the close button only for dialogs the user may close.
        /// </summary>
        public void SetCloseVisibility(bool allowsClosing)
        {
            this.closeButton.Visibility = allowsClosing ? Visibility.Visible : Visibility.Collapsed;
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
        }
    }
}
