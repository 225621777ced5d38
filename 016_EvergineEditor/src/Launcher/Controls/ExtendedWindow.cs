using System.Windows;

namespace Evergine.Editor.Launcher.Controls
{
    /// <summary>
    /// Window base of the launcher's main window: no system title bar (the window draws its own,
    /// with the close command bound in XAML), resizable, centred on screen.
    /// </summary>
    public class ExtendedWindow : Window
    {
        public ExtendedWindow()
        {
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.CanResize;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
