/*
 * Code-behind for the launcher's main window, which draws its own title bar. The constructor
 * applies window workarounds, builds the XAML, gets the app service and the view model from the
 * application's service provider, then applies the theme. Caption commands and title-bar clicks
 * map onto the system minimize, maximize or restore, and close actions. Other code can switch the
 * navigation area on or off.
 */
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Launcher.ViewModels;
using Evergine.Editor.WPF.Toolkit.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;
using System.Windows.Input;

namespace Evergine.Editor.Launcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private IAppService app;
        public MainWindow()
        {
            // Runs before InitializeComponent, so it acts on the window before the XAML content
            // exists.
            WindowWorkarounds.Apply(this);

            // Creates the named navigation element that SetNavigationEnabled later uses.
            this.InitializeComponent();

            this.app = App.Current.ServiceProvider.GetService<IAppService>();
            this.DataContext = App.Current.ServiceProvider.GetService<MainViewModel>();

            this.app.ApplyTheme();
        }

        public void EnableNavigation() => this.SetNavigationEnabled(true);      

        public void DisableNavigation() => this.SetNavigationEnabled(false);

        private void SetNavigationEnabled(bool enabled)
        {
            this.navigation.IsEnabled = enabled;
        }

        private void CanExecuteWindowAction(object sender, CanExecuteRoutedEventArgs e)
        {
            // The caption commands are always executable, so their buttons never grey out.
            e.CanExecute = true;
        }

        private void ExecutedMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void ExecutedMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            this.ToggleWindowState();
        }

        private void ExecutedCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void TitleBarPanelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single press drags the window. A double press toggles maximize only when resizing
            // is allowed.
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
            else if (e.ClickCount == 2 && this.ResizeMode != ResizeMode.NoResize)
            {
                this.ToggleWindowState();
            }
        }

        private void ToggleWindowState()
        {
            // A minimized window matches neither case, so toggling leaves it unchanged.
            switch (this.WindowState)
            {
                case WindowState.Normal:
                    SystemCommands.MaximizeWindow(this);
                    break;
                case WindowState.Maximized:
                    SystemCommands.RestoreWindow(this);
                    break;
            }
        }
    }
}
