namespace Evergine.Editor.Launcher.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateProjectView.xaml
    /// </summary>
    public partial class CreateProjectView
    {
        public CreateProjectView()
        {
            this.InitializeComponent();
        }
    }
}
