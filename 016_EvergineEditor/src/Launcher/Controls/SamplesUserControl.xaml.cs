namespace Evergine.Editor.Launcher.Controls
{
    /// <summary>
    /// Interaction logic for SamplesUserControl.xaml
    /// </summary>
    public partial class SamplesUserControl
    {
        public SamplesUserControl()
        {
            // Loads the layout defined in the matching XAML.
            this.InitializeComponent();
        }
    }
}
