/*
 * Checks a server for a newer release and, with the user's consent, downloads and launches its
 * installer. Start fires CheckUpdate without awaiting it. CheckUpdate fetches the latest version
 * text, compares it with the running version and, only if the running one is older, asks the user
 * through IAlertService before downloading. A Progress callback writes download progress into
 * downloadProgress, which each Update reads to draw a progress window. On a successful download,
 * the installer is started silently and the application is asked to close.
 */
using Microsoft.Extensions.Logging;
using Typhoon.Features.IO;
using Typhoon.Features.UI;
using Evergine.Framework;
using Evergine.Bindings.Imgui;
using Evergine.Mathematics;
using Evergine.UI;
using Typhoon.Features.Versioning;
using Typhoon.PlugIns;
using OperationResult;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using System;
using System.Diagnostics;

namespace Typhoon.Features.Updating;

public class UpdateBehavior : Behavior
{
    /// <summary>
    /// Static, so all instances share one HttpClient.
    /// </summary>
    private static readonly HttpClient Client = new HttpClient();
    // TYPHOON_UPDATES_URL points the update check at another server (e.g. the local stand-in).
    private static readonly string UpdatesBaseUrl = Environment.GetEnvironmentVariable("TYPHOON_UPDATES_URL")?.TrimEnd('/') ?? "https://updates.example";
    /// <summary>
    /// Trailing slashes are trimmed from the base, so joining it with these paths yields a single
    /// slash. When the variable is unset, the fixed default base is used.
    /// </summary>
    private static readonly string LatestFileUrl = UpdatesBaseUrl + "/installers/release/latest.txt";
    private static readonly string InstallerFileUrl = UpdatesBaseUrl + "/installers/release/Setup.Typhoon.exe";
    private readonly ILogger logger;

    private readonly ICloseApplicationService closeApplicationService;
    private readonly IAlertService alertService;
    private readonly VersioningService versioningService;
    private readonly DownloadService downloadService;

    /// <summary>
    /// Holds values from 0 to 1. The dialog shows only while the value is strictly between them,
    /// and 0 means no download is running.
    /// </summary>
    private float downloadProgress;

    public UpdateBehavior(ILogger logger,
                          ICloseApplicationService closeApplicationService,
                          IAlertService alertService,
                          VersioningService versioningService,
                          DownloadService downloadService
        )
    {
        this.logger = logger;
        this.versioningService = versioningService;
        this.closeApplicationService = closeApplicationService;
        this.alertService = alertService;
        this.downloadService = downloadService;

        this.logger.LogInformation("Online update service Initialized.");
    }

    /// <summary>
    /// manualTrigger only decides whether an up-to-date result is shown to the user. A failed
    /// version fetch returns silently in both cases.
    /// </summary>
    public async Task CheckUpdate(bool manualTrigger)
    {
        var latestVersionResult = await this.GetLatestVersion();
        if (latestVersionResult.IsError)
            return;

        var newVersion = latestVersionResult.Value;

        if (!this.NeedToUpdate(newVersion, manualTrigger))
            return;

        await this.RunUpdateInstaller(newVersion);
    }

    protected override void Start()
    {
        base.Start();
        // The task is discarded, so Start returns at once without waiting for the network check.
        _ = this.CheckUpdate(false);
    }

    protected override void Update(TimeSpan gameTime)
    {
        this.ShowProgressDialog();
    }

    unsafe void ShowProgressDialog()
    {
        // The window also hides at exactly 1, once the download reports completion.
        if (this.downloadProgress <= 0 || this.downloadProgress >= 1)
            return;

        ImGuiViewport* viewport = ImguiNative.igGetMainViewport();
        ImguiNative.igSetNextWindowPos(viewport->GetCenter(), ImGuiCond.Appearing, Vector2.One / 2);

        bool pOpened = true;
        // igEnd below runs whether or not igBegin returned true, as ImGui requires for igBegin.
        // pOpened is a fresh local each frame.
        if (ImguiNative.igBegin("Installer Download...", ImGUIHelpers.Pointer(ref pOpened), ImGuiWindowFlags.NoResize | ImGuiWindowFlags.NoMove | ImGuiWindowFlags.AlwaysAutoResize))
        {
            ImguiNative.igText("Downloading Installer...");

            ImguiNative.igSeparator();
            ImguiNative.igProgressBar(this.downloadProgress, new Vector2(200, 30), null);
            ImguiNative.igSeparator();
            ImguiNative.igText("Installation will start after download.");
        }
        ImguiNative.igEnd();
    }

    private async Task<Result<string>> GetLatestVersion()
    {
        logger.LogInformation("Checking online update version.");
        using var response = await Client.GetAsync(LatestFileUrl);
        // A non-success status turns into an error result, which makes CheckUpdate return without
        // prompting.
        if (!response.IsSuccessStatusCode)
        {
            var message = "Error downloading latest version file.";
            logger.LogInformation(message);
            return Helpers.Error();
        }

        // Removes carriage returns, line feeds and tabs anywhere in the body, so a file holding
        // "1.2.3\r\n" yields "1.2.3".
        var latestVersion = (await response.Content.ReadAsStringAsync()).Replace("\r",string.Empty).Replace("\n", string.Empty).Replace("\t", string.Empty);
        logger.LogInformation("Latest online version: " + latestVersion);

        return Helpers.Ok(latestVersion);
    }

    private bool NeedToUpdate(string onlineVersion, bool manualTriggered)
    {
        bool needToUpdate = true;

        var ownVersion = this.versioningService.GetTyphoonVersion();
        var versionComparison = this.versioningService.CompareVersions(ownVersion, onlineVersion);

        // Only Older triggers an update. Same and Newer both count as up to date.
        if (versionComparison != Features.Versioning.VersionComparison.Older)
        {
            logger.LogInformation("Application is up to date.");

            if (manualTriggered)
            {
                this.alertService.Show("Application is up to date. No new version available", "Update Service");
            }

            needToUpdate = false;
        }

        return needToUpdate;
    }

    private async Task RunUpdateInstaller(string onlineVersion)
    {
        logger.LogInformation("New online version available.");

        var needsToUpdate = await this.alertService.ShowAcceptCancel("New version found: " + onlineVersion + ".\n\nDo you want to update the application to the new version?\n\nAccepting this will close the current session.", "Yes", "No", "New online version available");

        if (!needsToUpdate)
        {
            logger.LogInformation("Application didn't update by user criteria.");
            return;
        }
        logger.LogInformation("Downloading installer.");

        // Each report overwrites downloadProgress, which Update reads to drive the progress bar.
        var progress = new Progress<float>(p =>
        {
            this.downloadProgress = p;
        });

        var resultDownload = await this.downloadService.DownloadFileAsync(InstallerFileUrl, progress, checkExtension: false, CancellationToken.None);
        try
        {
            // A failed download skips the installer, leaving the application open; only the
            // progress reset in finally runs.
            if (resultDownload.IsSuccess)
            {
                // The downloaded file path is started with the /SILENT argument before the
                // application is asked to close.
                Process.Start(resultDownload.Value, "/SILENT");
                this.closeApplicationService.Close();
            }
        }
        catch (Exception ex)
        {
            // Exceptions from starting the installer or closing the application are logged and not
            // rethrown.
            logger.LogInformation("Error starting installer: " + ex.Message);
        }
        finally
        {
            // Runs after success, failure and exception alike. After a 100 ms wait, resetting
            // progress to 0 hides the download window.
            await Task.Delay(100);
            this.downloadProgress = 0;
        }
    }
}
