namespace Evergine.Editor.Launcher.Controls
{
    /// <summary>
    /// Interaction logic for SettingsUserControl.xaml
    /// </summary>
    public partial class SettingsUserControl
    {
        public SettingsUserControl()
        {
            // Loads the layout defined in the matching XAML.
            this.InitializeComponent();
        }
    }
}
