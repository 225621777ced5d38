/*
 * Provides the common bindable state for a download dialog: a title, a file name, a message, a
 * progress value and an installation report. Initialization does no work, and AllowsClosing can
 * only be set from a subclass.
 */
using System.Threading.Tasks;
using Evergine.Project.Models;

namespace Evergine.Editor.Launcher.ViewModels
{
    public abstract class FileDownloadDialogViewModel : BaseDialogViewModel
    {
        private string title;
        private string fileName;
        private string message;
        private double progress;
        private InstallReport installationReport;

        public string Title
        {
            get => this.title;
            set => this.SetProperty(ref title, value);
        }

        public string FileName
        {
            get => this.fileName;
            set => this.SetProperty(ref fileName, value);
        }

        public string Message
        {
            get => this.message;
            set => this.SetProperty(ref message, value);
        }

        public InstallReport InstallationReport
        {
            get => this.installationReport;
            set
            {
                // A change notification for Progress is raised only when SetProperty reports that
                // the report was actually replaced. The progress field itself is left untouched
                // here.
                if(this.SetProperty(ref installationReport, value))
                {
                    this.OnPropertyChanged("Progress");
                }
            }
        }

        public double Progress
        {
            get => this.progress;
            set => this.SetProperty(ref this.progress, value);
        }

        public override bool AllowsClosing { get; protected set; }

        /// <summary>
        /// Completes at once and ignores the parameter.
        /// </summary>
        public override Task InitializeAsync(object parameter = null) =>
            Task.CompletedTask;
    }
}
