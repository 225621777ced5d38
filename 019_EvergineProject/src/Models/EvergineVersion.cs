/*
 * Represents one Evergine Studio version string and installs, uninstalls or locates it on disk
 * through a shared EvergineVersionService, which owns the install paths and the installed-state
 * check. Install resolves a download source if none was given, then downloads, extracts and marks
 * the version under an exclusive lock file, retrying on IO errors. Equality uses the raw version
 * string, while ordering parses versions with NuGet semantic-version rules.
 */
using NuGet.Versioning;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Evergine.Project.Models
{
    public class EvergineVersion : IComparable<EvergineVersion>, IComparable, IEquatable<EvergineVersion>
    {
        private readonly EvergineVersionService waveVersionService;

        public string Version { get; private set; }
        public EvergineSource Source { get; private set; }
        /// <summary>
        /// Asked of the service on every read rather than cached, so it reflects installs or
        /// deletions made elsewhere.
        /// </summary>
        public bool Installed { get => waveVersionService.CheckVersionInstalled(Version); }

        /// <summary>
        /// Leaves Source null; Install looks one up on demand.
        /// </summary>
        public EvergineVersion(string version, EvergineVersionService waveVersionService)
            : this(version, null, waveVersionService)
        {
        }

        public EvergineVersion(string version, EvergineSource source, EvergineVersionService waveVersionService)
        {
            this.Version = version;
            this.Source = source;

            this.waveVersionService = waveVersionService;
        }

        public async Task Install(IProgress<InstallReport> installProgress)
        {
            if (this.Installed)
            {
                throw new InvalidOperationException("This Evergine Studio version is installed.");
            }

            if (this.Source == null)
            {
                // The found source is stored, so later installs of this instance skip the lookup.
                var versionSource = await this.waveVersionService.FindVersionSource(this.Version).ConfigureAwait(false);

                this.Source = versionSource;
            }

            if (this.Source == null)
            {
                throw new InvalidOperationException("Not available source to install this version.");
            }

            await this.InnerInstall(this.Source, installProgress);
            // Runs only after InnerInstall returns without throwing.
            this.waveVersionService.FireInstalledVersionsChanged();
        }

        private async Task InnerInstall(EvergineSource source, IProgress<InstallReport> installProgress)
        {
            var versionInstallPath = this.waveVersionService.GetVersionInstallPath(Version);
            Directory.CreateDirectory(versionInstallPath);

            var installed = false;
            var downloaded = false;
            var pendingRetries = 3;
            // pendingRetries starting at 3 gives three attempts: failures at 3 and 2 each wait a
            // second, and a failure at 1 is rethrown.
            while (!installed && pendingRetries > 0)
            {
                //If AntiVirus detect the file as a virus maybe IOException is thrown
                try
                {
                    var lockFilePath = Path.Combine(versionInstallPath, ".install");
                    // FileShare.None makes this file an exclusive lock, so a second installer of
                    // the same version gets an IOException and retries; DeleteOnClose removes it
                    // when the block ends, including on exceptions.
                    using (var stream = new FileStream(lockFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8192, FileOptions.DeleteOnClose))
                    {
                        // Checked again under the lock because another installer may have finished
                        // while this one waited.
                        if (!this.Installed)
                        {
                            var downloadFileName = Path.Combine(versionInstallPath, Version + ".zip");
                            using (var downloadStream = new FileStream(downloadFileName, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                            {
                                var downloadProgress = new Progress<DownloadReport>(x => installProgress.Report(InstallReport.FromReportDownload(x)));
                                await source.DownloadVersionAsync(downloadStream, Version, downloadProgress).ConfigureAwait(false);
                                await downloadStream.FlushAsync().ConfigureAwait(false);
                                // Once set, any later IOException is rethrown instead of retried,
                                // so a completed download is never fetched again.
                                downloaded = true;
                            }

                            // Extract to folder
                            installProgress.Report(InstallReport.ExtractReport());
                            // Extracts into the same folder that holds the zip and the lock file.
                            System.IO.Compression.ZipFile.ExtractToDirectory(downloadFileName, versionInstallPath);

                            // Install file
                            File.WriteAllText(this.waveVersionService.GetVersionInstalledFile(Version), $"Version installed: {DateTimeOffset.Now}");

                            // Delete source zip
                            File.Delete(downloadFileName);
                        }
                    }

                    // Also reached when the version was already installed, ending the loop without
                    // any work.
                    installed = true;
                }
                catch (IOException)
                {
                    if (downloaded || pendingRetries <= 1)
                    {
                        throw;
                    }

                    pendingRetries--;
                    await Task.Delay(1000);
                }
            }
        }

        public Task Uninstall()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException("This Evergine Studio version is not installed.");
            }

            // Removes the whole version folder recursively, including the installed marker.
            Directory.Delete(this.waveVersionService.GetVersionInstallPath(Version), true);
            this.waveVersionService.FireInstalledVersionsChanged();

            return Task.CompletedTask;
        }

        public string GetTemplatesFolder()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException("This Evergine Studio version is not installed.");
            }

            var templatesFolder = Path.Combine(this.waveVersionService.GetVersionInstallPath(Version), "Templates");
            return templatesFolder;
        }

        public string GetEditorPath()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException("This Evergine Studio version is not installed.");
            }

            var editorPath = Path.Combine(this.waveVersionService.GetVersionInstallPath(Version), "Editor", "Evergine.Editor.WPF.exe");
            return editorPath;
        }

        public bool Equals(EvergineVersion other)
        {
            // Compares version strings exactly, so "1.0" and "1.0.0" are not equal even though
            // CompareTo ranks them the same.
            return this.Version == other?.Version;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as EvergineVersion);
        }

        public override int GetHashCode()
        {
            return this.Version.GetHashCode();
        }

        public int CompareTo(EvergineVersion other)
        {
            // If either string does not parse, or other is null, the versions are treated as
            // equal.
            if (!NuGetVersion.TryParse(this.Version, out var thisVersion) ||
                !NuGetVersion.TryParse(other?.Version, out var otherVersion))
            {
                return 0;
            }

            // Compares numerically: "1.2.0" against "1.10.0" gives a negative result, whereas
            // plain string order would put "1.10.0" first.
            return thisVersion.CompareTo(otherVersion);
        }

        public int CompareTo(object obj)
        {
            // A non-EvergineVersion argument becomes null and so compares as 0.
            return this.CompareTo(obj as EvergineVersion);
        }
    }
}
