/*
 * Checks a remote INI file for a newer launcher release, downloads its installer into the temp
 * folder, verifies the installer's MD5, and launches it when the app closes. Initialize drives the
 * flow. CheckUpdates reads the release info through ReadReleaseInfoFromStream and keeps it only if
 * MustUpdateToRelease accepts it. GetAndCheckReleaseAsync then stores the verified installer path
 * in installerPath. Assigning LauncherUpdateAvailableVersion raises a change event, and Initialize
 * hooks AppService_OnCloseAutoUpdate to the app's close event, which InstallUpdate later swaps for
 * AppService_OnCloseUpdate. Failures in checking, parsing or downloading are traced and become
 * null results instead of propagating.
 */
using System;
using System.Linq;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Evergine.Editor.Launcher.Models;
using Evergine.Project;
using SharpINI;

namespace Evergine.Editor.Launcher.Services
{
    public class UpdaterService
    {
        /// <summary>
        /// Read once from the "EditorUpdateUrl" setting; CheckUpdates fetches the release INI from
        /// it.
        /// </summary>
        private string updateUrl;
        /// <summary>
        /// Holds the verified installer path, or null when the download or MD5 check failed; both
        /// close handlers skip launching when it is null or empty.
        /// </summary>
        private string installerPath;
          private EvergineRelease launcherUpdateAvailableVersion;
        private readonly LauncherConfiguration launcherConfiguration;
        private readonly IAppService appService;
        /// <summary>
        /// Shared by every instance for both the release-info request and the installer download.
        /// </summary>
        private static HttpClient httpClient = new HttpClient();

        public event EventHandler LauncherUpdateAvailableVersionChanged;

        /// <summary>
        /// The private setter raises LauncherUpdateAvailableVersionChanged on every assignment,
        /// even if the value is the same.
        /// </summary>
        public EvergineRelease LauncherUpdateAvailableVersion
        {
            get
            {
                return this.launcherUpdateAvailableVersion;
            }

            private set
            {
                this.launcherUpdateAvailableVersion = value;
                this.LauncherUpdateAvailableVersionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public UpdaterService(NameValueCollection settingsValues, LauncherConfiguration launcherConfiguration, IAppService appService)
        {
            this.updateUrl = settingsValues["EditorUpdateUrl"];
            this.launcherConfiguration = launcherConfiguration;
            this.appService = appService;
        }

        /// <summary>
        /// Being async void, callers cannot await this; they learn of an update through
        /// LauncherUpdateAvailableVersionChanged. The version is published even when installerPath
        /// comes back null, in which case the close handlers do nothing.
        /// </summary>
        public async void Initialize()
        {
            EvergineRelease newEvergineRelease = await this.CheckUpdates();

            if (newEvergineRelease != null && !this.IsDevelopmentEnvironment())
            {
                this.installerPath = await this.GetAndCheckReleaseAsync(newEvergineRelease);

                this.LauncherUpdateAvailableVersion = newEvergineRelease;
                this.appService.OnClose += this.AppService_OnCloseAutoUpdate;
            }
        }

        /// <summary>
        /// Only launches the installer when the user's AutoUpdateLauncher setting is on and a
        /// downloaded path exists.
        /// </summary>
        private void AppService_OnCloseAutoUpdate(object sender, EventArgs e)
        {
            if (this.launcherConfiguration.Settings.AutoUpdateLauncher)
            {
                if (!string.IsNullOrEmpty(this.installerPath) && this.installerPath.Any())
                {
                    // We install the new version in silent mode.
                    Process.Start(this.installerPath, "/silent");
                }
            }
        }

        /// <summary>
        /// Returns null when the request throws, the INI has no usable release, or the release is
        /// not newer than the running app.
        /// </summary>
        private async Task<EvergineRelease> CheckUpdates()
        {
            try
            {
                using (var stream = await httpClient.GetStreamAsync(this.updateUrl))
                {
                    var evergineRelease = this.ReadReleaseInfoFromStream(stream);

                    if (this.MustUpdateToRelease(evergineRelease))
                    {
                        return evergineRelease;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error checking updates: " + ex);
            }

            return null;
        }

        /// <summary>
        /// Any exception while reading or converting the section's values is traced and turns into
        /// null, which CheckUpdates treats as no update.
        /// </summary>
        private EvergineRelease ReadReleaseInfoFromStream(Stream contentStream)
        {
            try
            {
                using (var contentReader = new StreamReader(contentStream))
                {
                    var contentString = contentReader.ReadToEnd();

                    var file = INIReader.ReadINI(contentString);

                    // If we don't have 'Evergine' section, we don't do anything.
                    if (!file.ContainsKey("Evergine"))
                    {
                        return null;
                    }

                    INISection evergineSection = file["Evergine"];

                    // Technically, we have always 'Name', 'URL', 'Size' and 'MD5' properties on INIFile.
                    string name = evergineSection["Name"];
                    string url = evergineSection["URL"];
                    int size = Convert.ToInt32(evergineSection["Size"]);
                    // Lowercased so it compares equal to the lowercase hex produced by CheckMD5.
                    string md5 = evergineSection["MD5"].ToLowerInvariant();
                    // Drops any suffix after '-', so "2.5.0-preview" parses as Version 2.5.0.
                    Version version = Version.Parse(evergineSection["Version"].Split('-').FirstOrDefault());

                    return new EvergineRelease
                    {
                        Name = name,
                        URL = url,
                        Version = version,
                        Size = size,
                        MD5 = md5,
                    };
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error parsing release info file from updater: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Order matters: the auto-update handler is detached, the app service is asked to close,
        /// and only then is AppService_OnCloseUpdate attached.
        /// </summary>
        public void InstallUpdate()
        {
            // Change the OnClose functionality to update the launcher.
            this.appService.OnClose -= this.AppService_OnCloseAutoUpdate;
            this.appService.Close();
            this.appService.OnClose += this.AppService_OnCloseUpdate;
        }

        private void AppService_OnCloseUpdate(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.installerPath))
            {
                // Same silent install as the auto-update path, plus the extra "-runAfterUpdate"
                // argument.
                Process.Start(this.installerPath, "/silent -runAfterUpdate");
            }
        }

        public Version GetCurrentVersion()
        {
            // Taken from the entry assembly, so it reflects the launcher executable's own version.
            return Assembly.GetEntryAssembly().GetName().Version;
        }

        private bool MustUpdateToRelease(EvergineRelease waveRelease)
        {
            var appVersion = this.GetCurrentVersion();

            return !this.IsDevelopmentEnvironment() && waveRelease != null
                && waveRelease.Version > appVersion;
        }

        private bool IsDevelopmentEnvironment()
        {
            var appVersion = this.GetCurrentVersion();
            // A debugger attached, or any build whose major version is 1, counts as a development
            // environment and suppresses updates.
            return Debugger.IsAttached || appVersion.Major == 1;
        }

        /// <summary>
        /// The first call passes retry as true. On an MD5 mismatch the file is deleted, the method
        /// waits five seconds, and it calls itself once with retry false. A second mismatch throws
        /// InvalidDataException, which the catch below turns into null.
        /// </summary>
        private async Task<string> GetAndCheckReleaseAsync(EvergineRelease release, bool retry = true)
        {
            if (release == null)
            {
                throw new ArgumentNullException(nameof(release));
            }

            try
            {
                // The version is part of the file name. For example, 3.2.0 gives
                // WaveLauncherInstaller3.2.0.exe, so a file cached for that version is reused and
                // only re-verified.
                string filenameVersion = $"WaveLauncherInstaller{release.Version}.exe";
                string downloadPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), filenameVersion);

                if (!File.Exists(downloadPath))
                {
                    // If we already have the '.exe' in the TEMP folder, we only check later the MD5 and we don't download it again.
                    using (var response = await httpClient.GetAsync(release.URL, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        // A non-success HTTP status throws here and ends in the catch, which
                        // returns null.
                        response.EnsureSuccessStatusCode();
                        using (Stream contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        using (var destStream = new FileStream(downloadPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, useAsync: true))
                        {
                            await contentStream.CopyToAsync(destStream).ConfigureAwait(false);
                        }
                    }
                }

                // MD5 check.
                if (!this.CheckMD5(downloadPath, release.MD5))
                {
                    // It is still possible that the CDN is uploading the files because multiple builds were done one right now.
                    // In case MD5 doesn't match something was wrong, so we delete the file and we wait 5 seconds and we try the download again, once; a second mismatch fails like any other download error.
                    File.Delete(downloadPath);
                    if (!retry)
                    {
                        throw new InvalidDataException("MD5 mismatch after downloading the installer again.");
                    }

                    Trace.TraceWarning("MD5 mismatch! Removing existing file and trying to download again in 5 seconds.");
                    await Task.Delay(5000).ConfigureAwait(false);
                    return await this.GetAndCheckReleaseAsync(release, false).ConfigureAwait(false);
                }

                return downloadPath;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error getting updates: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Check MD5 of exsiting file.
        /// </summary>
        /// <param name="filename">File name.</param>
        /// <param name="hashToMatch">MD5 hash you are suspecting to be the same.</param>
        /// <returns>true if MD5s match, false otherwise.</returns>
        private bool CheckMD5(string filename, string hashToMatch)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filename))
            {
                // BitConverter yields dash-separated uppercase pairs such as "AB-CD". Removing the
                // dashes and lowercasing gives the same format as the MD5 read from the INI.
                string hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                return hash == hashToMatch;
            }
        }
    }
}
