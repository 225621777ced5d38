/*
 * Dialog view model that installs one engine version, passed in as the navigation parameter. It
 * shows install progress in the inherited Message and Progress fields and closes the dialog when
 * the install ends.
 */
using Evergine.Editor.Launcher.Models;
using Evergine.Editor.Launcher.Properties;
using Evergine.Editor.Launcher.Services;
using Evergine.Project.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Evergine.Editor.Launcher.ViewModels
{
    public class ProjectInstallViewModel : FileDownloadDialogViewModel, IProgress<InstallReport>
    {
        private readonly IAppService appService;
        private readonly ILogger logger;
        private EvergineVersion version;

        public ProjectInstallViewModel(IAppService appService, ILogger<ProjectInstallViewModel> logger)
        {
            this.appService = appService;
            this.logger = logger;
            this.Title = Resources.InstallEvergineVersionDialogTitle;
        }

        public override Task InitializeAsync(object parameter = null)
        {
            // A parameter that is not a version is ignored; a version stored by an earlier call is
            // then reused, and with none stored nothing happens.
            if (parameter is EvergineVersion version)
            {
                this.version = version;
                this.FileName = version.Version;
            }

            if (this.version == null)
            {
                return Task.CompletedTask;
            }

            return this.InstallAsync();
        }

        void IProgress<InstallReport>.Report(InstallReport report)
        {
            this.Message = report.TaskDescription;
            // A report without a percentage sets Progress to 0.
            this.Progress = report.TaskPercentage.GetValueOrDefault();
        }

        private async Task InstallAsync()
        {
            try
            {
                // Passes this object as the progress sink, so each install step arrives in Report
                // above. I/O failures are shown to the user with their message, while any other
                // failure is only logged.
                await this.version.Install(this);
            }
            catch (System.IO.IOException ex)
            {
                this.appService.ShowDialog(Resources.GenericError, ex.Message);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"The version install process has failed. Version '{this.version.Version}'");
            }
            finally
            {
                // Runs after success and after each caught failure, so the dialog closes once the
                // attempt is over.
                this.appService.CloseBaseDialogs();
            }
        }
    }
}
