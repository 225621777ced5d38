namespace Evergine.Editor.Launcher.Controls
{
    /// <summary>
    /// Interaction logic for SupportUserControl.xaml
    /// </summary>
    public partial class SupportUserControl
    {
        public SupportUserControl()
        {
            // Loads the layout defined in the matching XAML.
            this.InitializeComponent();
        }
    }
}
