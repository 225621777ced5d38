/*
 * Dialog view model that downloads one sample, passed as the navigation parameter, reports the
 * transfer in the inherited Message and Progress fields, then opens the result. Samples flagged
 * OpensInEvergineStudio are started through StartProjectCommand with the first .weproj found
 * anywhere under the download folder. Other samples have their first .sln opened through the app
 * service. One CancellationTokenSource per download lets a new download or Dispose cancel the one
 * in progress, and the dialog closes when the attempt ends, whatever its result.
 */
using Evergine.Editor.Launcher.Commands;
using Evergine.Editor.Launcher.Models;
using Evergine.Editor.Launcher.Properties;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Evergine.Project.Models;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Evergine.Editor.Launcher.ViewModels
{
    public class SampleDownloadDialogViewModel : FileDownloadDialogViewModel, IDisposable, IProgress<DownloadReport>
    {
        private readonly IAppService appService;
        private readonly TrySampleService trySampleService;
        private readonly StartProjectCommand startProjectCommand;
        private readonly ILogger logger;
        private Sample sample;
        /// <summary>
        /// Null when no download is running or after CancelDownload; replaced by
        /// DownloadResourceAsync for each new download.
        /// </summary>
        private CancellationTokenSource downloadCts = null;

        public SampleDownloadDialogViewModel(
            IAppService appService,
            TrySampleService trySampleService,
            StartProjectCommand startProjectCommand,
            ILogger<SampleDownloadDialogViewModel> logger)
        {
            this.appService = appService;
            this.trySampleService = trySampleService;
            this.startProjectCommand = startProjectCommand;
            this.logger = logger;

            this.Title = Resources.DownloadingSampleDialogTitle;
            this.AllowsClosing = true;
        }

        public override Task InitializeAsync(object parameter = null)
        {
            // A parameter that is not a sample leaves any sample from an earlier call in place.
            if (parameter is Sample sample)
            {
                this.sample = sample;
                this.FileName = sample.Title;
            }

            if(this.sample == null)
            {
                return Task.CompletedTask;
            }

            return this.DownloadResourceAsync();
        }

        /// <summary>
        /// Disposing the dialog cancels any download still running.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.CancelDownload();
        }

        void IProgress<DownloadReport>.Report(DownloadReport report)
        {
            // A zero FileSize means the total is unknown; using the bytes received so far as the
            // size avoids computing the percentage against zero, e.g. 2048 bytes received with
            // size 0 becomes 2048 of 2048.
            if (report.FileSize == 0)
            {
                report.FileSize = report.DownloadedBytes;
            }

            this.Message = report.GetTransferSpeedDisplayText();
            this.Progress = report.GetCurrentProgressPercentage();
        }

        private async Task DownloadResourceAsync()
        {
            // Cancels an earlier download from this dialog before creating a new token source, so
            // only the newest download from this object holds a live token.
            this.CancelDownload();

            downloadCts = new CancellationTokenSource();

            try
            {
                // The service returns the folder the sample was placed in; the searches below
                // recurse through its subfolders.
                string path = await this.trySampleService.DownloadSampleAsync(this.sample, this, this.downloadCts.Token);

                if (this.sample.OpensInEvergineStudio)
                {
                    var options = new EnumerationOptions() { RecurseSubdirectories = true };
                    string project = Directory.EnumerateFiles(path, "*.weproj", options).FirstOrDefault();
                    this.startProjectCommand.Execute(project);
                }
                else
                {
                    var options = new EnumerationOptions() { RecurseSubdirectories = true };
                    string project = Directory.EnumerateFiles(path, "*.sln", options).FirstOrDefault();
                    this.appService.OpenUri(project);
                }
            }
            catch (TaskCanceledException)
            {
                //NOP - User Cancelled
            }
            catch (HttpRequestException ex)
            {
                // HTTP failures show a generic network message, while other failures show the
                // exception's own message; a cancelled download shows nothing.
                this.logger.LogError(ex, "Error loading samples list");
                this.appService.ShowDialog(Resources.GenericHttpError, Resources.GenericHttpMessage);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"Error downloading and opening sample {this.sample.Title}");
                this.appService.ShowDialog(Resources.GenericError, ex.Message);
            }
            finally
            {
                // Runs after success, cancellation or failure, so the dialog closes in each case.
                this.appService.CloseBaseDialogs();
            }
        }

        /// <summary>
        /// Cancels Current Active Download.
        /// </summary>
        private void CancelDownload()
        {
            // Cancels the token the running download was given and drops the source, leaving
            // downloadCts null.
            downloadCts?.Cancel();
            downloadCts = null;
        }
    }
}
