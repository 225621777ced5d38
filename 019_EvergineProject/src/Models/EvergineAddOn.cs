#if EVERGINE_ASSETS
using Evergine.Assets;
#endif
using SharpYaml.Serialization;
using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Evergine.Project.Models
{
    /// <summary>
    /// This class represent an Evergine add-on, you can call method to install, uninstall or obtain information about them.
    /// </summary>
    public class EvergineAddOn : IComparable, IComparable<EvergineAddOn>, IEquatable<EvergineAddOn>
    {
        /// <summary>
        /// Extension for Evergine add-on packages.
        /// </summary>
        public const string Extension = ".wepkg";

        /// <summary>
        /// Regular expression to extract the package name and version.
        /// </summary>
        /// <remarks>
        /// The Regex is based in the official NuGet Package.
        /// https://github.com/NuGet/NuGet.Client/blob/dev/src/NuGet.Core/NuGet.Versioning/SemanticVersion.cs#L13
        /// </remarks>
        public static readonly Regex EvergineAddOnIdRegex = new Regex("^(.*?)\\.((?:\\.?[0-9]+){3,}(?:-[a-zA-Z0-9](?:[-a-zA-Z0-9])*)?)$", RegexOptions.Compiled);

        private readonly EvergineAddOnsService evergineAddOnService;

        /// <summary>
        /// Gets the identifier of this add-on.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Gets the packages source for this add-on
        /// </summary>
        public EvergineSource Source { get; private set; }

        /// <summary>
        /// Gets the name of this add-on.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the version of this add-on.
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// Gets a value indicating if this add-on is installed.
        /// </summary>
        public bool Installed
        {
            get
            {
                // This is not cached; every read asks the service, so the value can change between
                // two calls.
                return this.evergineAddOnService.CheckAddOnInstalled(this);
            }
        }

        /// <summary>
        /// Gets a value indicating if this is a core add-on.
        /// </summary>
        public bool IsCoreAddOn { get; private set; }

        /// <summary>
        /// Gets add-ons server metadata
        /// </summary>
        public EvergineAddOnMetadata Metadata { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvergineAddOn"/> class.
        /// </summary>
        /// <param name="addOn">Add-on definition. The Id should be in format [Name].[Major].[Minor].[Revision]. Example: Evergine.Physics2D.2020.6.18.1</param>
        /// <param name="metadata">Add-on metadata</param>
        /// <param name="addOnsService">Evergine add-on service</param>
        public EvergineAddOn(string addOn, EvergineAddOnMetadata metadata, EvergineAddOnsService addOnsService)
            : this(addOn, null, metadata, addOnsService)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvergineAddOn"/> class.
        /// </summary>
        /// <param name="addOn">Add-on definition. The Id should be in format [Name].[Major].[Minor].[Revision]. Example: Evergine.Physics2D.2020.6.18.1</param>
        /// <param name="source">Add-on source</param>
        /// <param name="metadata">Add-on metadata</param>
        /// <param name="addOnsService">Evergine add-on service</param>
        public EvergineAddOn(string addOn, EvergineSource source, EvergineAddOnMetadata metadata, EvergineAddOnsService addOnsService)
        {
            this.Id = addOn;
            this.Source = source;
            this.Metadata = metadata;
            // The name match is lazy and the version must be dot-separated digit runs with an
            // optional "-tag" suffix. For example, "Evergine.Physics2D.2020.6.18.1" gives Name
            // "Evergine.Physics2D" and Version "2020.6.18.1".
            var match = EvergineAddOnIdRegex.Matches(addOn);
            // This pattern always has three groups (whole match, name, version), so success
            // effectively depends on there being a match.
            if (match.Count > 0 && match[0].Groups.Count == 3)
            {
                this.Name = match[0].Groups[1].Value;
                this.Version = match[0].Groups[2].Value;
                this.IsCoreAddOn = addOnsService.IsCoreAddOn(this.Name);
            }
            else
            {
                // A null id never reaches here, because Regex.Matches throws on null input first.
                // So a constructed instance always has a non-null Id, Name and Version.
                throw new InvalidOperationException($"The package id string is not valid: '{addOn}'");
            }

            this.evergineAddOnService = addOnsService;
        }

        /// <summary>
        /// Install this add-on.
        /// </summary>
        /// <returns>Task to await.</returns>
        public async Task Install(IProgress<InstallReport> installProgress)
        {
            if (this.Installed)
            {
                throw new InvalidOperationException($"This Evergine add-on is already installed.");
            }

            // A source found here is stored on this instance and reused by later calls.
            if (this.Source == null)
            {
                this.Source = await this.evergineAddOnService.FindAddOnSource(this).ConfigureAwait(false);
            }

            if (this.Source == null)
            {
                throw new InvalidOperationException($"Not available source to install this add-on.");
            }

            await this.InnerInstall(this.Source, installProgress);

            // Listeners are notified only after the install has completed; a failure propagates
            // without firing.
            this.evergineAddOnService.FireInstalledAddOnsChanged();
        }

        private async Task InnerInstall(EvergineSource source, IProgress<InstallReport> installProgress)
        {
            var addOnInstallPath = this.evergineAddOnService.GetAddOnInstallPath(this);

            if (!Directory.Exists(addOnInstallPath))
            {
                Directory.CreateDirectory(addOnInstallPath);
            }

            bool installed = false;
            while (!installed)
            {
                bool lockTaken = false;
                try
                {
                    var lockFile = Path.Combine(addOnInstallPath, ".install");
                    // The lock is a FileShare.None stream with DeleteOnClose, so only one
                    // installer at a time can hold ".install" for this folder. A second one gets
                    // an IOException and falls through to the retry below, and the file disappears
                    // when the holder closes it.
                    using (var mutex = new FileStream(lockFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8192, FileOptions.DeleteOnClose))
                    {
                        lockTaken = true;
                        // This is checked again after the lock is taken. A concurrent installer
                        // may have finished while this one was waiting, and then the download and
                        // extraction are skipped.
                        if (!this.Installed)
                        {
                            var downloadFileName = Path.Combine(addOnInstallPath, this.Id + Extension);
                            using (var stream = new FileStream(downloadFileName, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                            {
                                // Download reports are converted to install reports. Progress<T>
                                // posts them to the context captured here, so they may arrive
                                // after the download has been awaited.
                                var downloadProgress = new Progress<DownloadReport>(x => installProgress.Report(InstallReport.FromReportDownload(x)));
                                await source.DownloadAddOnAsync(stream, this.Id, downloadProgress).ConfigureAwait(false);
                                // The package is flushed before the stream is disposed, so the
                                // extraction reads the complete file.
                                await stream.FlushAsync().ConfigureAwait(false);
                            }

                            installProgress.Report(InstallReport.ExtractReport());

                            ZipExtractToDirectory(downloadFileName, addOnInstallPath);
                            // The installed file is written only after every entry has been
                            // extracted, so a failed extraction does not leave it behind.
                            File.WriteAllText(this.evergineAddOnService.GetAddOnInstalledFile(this), $"Version installed: {DateTimeOffset.Now}");
                            // The package is deleted last. If anything before this throws, it
                            // stays in the install folder and is recreated by the next attempt.
                            File.Delete(downloadFileName);
                        }
                    }

                    installed = true;
                }
                catch (IOException) when (!lockTaken)
                {   
                    await Task.Delay(1000);
                }
            }
        }

        private static void ZipExtractToDirectory(string zipFile, string outputDirectory)
        {
            if (Path.PathSeparator == '\\')
            {
                ZipFile.ExtractToDirectory(zipFile, outputDirectory);
                return;
            }

            // See this issue: https://github.com/dotnet/runtime/issues/46636
            // On macOS (or other OSX) and Linux, when the zip has been packaged 
            // correctly, the File.ExtractToDirectory, does not generate the 
            // correct entry. Instead, it = ignores completely the root folder
            // and generate the files and folders without executing the code. 
            // by the way, it is generating twice the files, on each sub folder.
            // The sanitazing process is failing. 
            // This code should be replaced when the bug is fixed, or removed 
            // when we package the zip files in a correct way, that should mean
            // use the ZipFile.CreateFromDirectory and use a system compliant when 
            // IncludeBaseDirecttory is false.
            var baseDirectory = Path.GetFullPath(outputDirectory);
            // The trailing separator keeps a sibling folder from passing the StartsWith test. For
            // example, "/addons/foo2/x" must not count as inside "/addons/foo".
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }

            // Paths are compared case-insensitively only where the directory separator is a
            // backslash.
            var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

            using (var archive = ZipFile.Open(zipFile, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    // Entry names may use backslashes, so they are normalised to '/'. GetFullPath
                    // then resolves ".." segments, and the result is checked against the install
                    // folder before anything is written.
                    var outputPath = Path.GetFullPath(Path.Combine(baseDirectory, entry.FullName.Replace('\\', '/')));
                    if (!outputPath.StartsWith(baseDirectory, comparison))
                    {
                        throw new InvalidOperationException($"The package entry '{entry.FullName}' is outside of the install folder.");
                    }

                    var outputDir = Path.GetDirectoryName(outputPath);
                    if (!Directory.Exists(outputDir))
                    {
                        Directory.CreateDirectory(outputDir);
                    }

                    // The overwrite flag lets re-extraction over an existing folder replace files
                    // instead of failing.
                    entry.ExtractToFile(outputPath, true);
                }
            }
        }

        /// <summary>
        /// Uninstall this add-on.
        /// </summary>
        /// <returns>Task to await.</returns>
        public Task Uninstall()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This Evergine add-on is not installed.");
            }

            // The whole install folder is removed recursively, including anything added to it
            // after installation.
            Directory.Delete(this.evergineAddOnService.GetAddOnInstallPath(this), true);

            this.evergineAddOnService.FireInstalledAddOnsChanged();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Get content folder path for this add-on.
        /// </summary>
        /// <returns>The path of Content folder for this add-on.</returns>
        public string GetContentFolder()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This Evergine add-on is not installed.");
            }

            return Path.Combine(this.evergineAddOnService.GetAddOnInstallPath(this), "Content");
        }

        /// <summary>
        /// Get source folder path for this add-on.
        /// </summary>
        /// <returns>The path of Source folder for this add-on.</returns>
        public string GetSourceFolder()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This Evergine add-on is not installed.");
            }

            return Path.Combine(this.evergineAddOnService.GetAddOnInstallPath(this), "Source");
        }

        /// <summary>
        /// Get Evergine add-on specification.
        /// </summary>
        /// <returns>The add-on specification.</returns>
        public AddOnSpecificationModel GetSpecification()
        {
            if (!this.Installed)
            {
                throw new InvalidOperationException($"This Evergine add-on is not installed.");
            }

            return GetAddOnSpecification(this.evergineAddOnService.GetAddOnInstallPath(this), this.Name);
        }

        /// <summary>
        /// Indicates whether the current addon is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this addon.</param>
        /// <returns>True if other is an addon and has the same identifier.</returns>
        public bool Equals(EvergineAddOn other)
        {
            return this.Id == other?.Id;
        }

        /// <summary>
        /// Indicates whether this instance and a specified object are equal.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>True if this instance and addon have the same identifier.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as EvergineAddOn);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Version is parsed from Id, so two add-ons with equal Id always hash the same, as
            // Equals requires.
            return this.Version.GetHashCode();
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and
        /// returns an integer that indicates whether the current instance precedes, follows,
        /// or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this addon.</param>
        /// <returns>A value that indicates the relative order of the identifiers.</returns>
        public int CompareTo(EvergineAddOn other)
        {
            // A null or non-add-on argument compares as null, and string.CompareTo(null) is
            // positive, so this instance sorts after it.
            return this.Id.CompareTo(other?.Id);
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and
        /// returns an integer that indicates whether the current instance precedes, follows,
        /// or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="obj">An object to compare with this addon.</param>
        /// <returns>A value that indicates the relative order of the identifiers.</returns>
        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as EvergineAddOn);
        }

        /// <summary>
        /// Helper method for get the add-on specification from yaml file.
        /// </summary>
        /// <param name="addOnPath">Add-on path on disk.</param>
        /// <param name="addOnName">Add-on name.</param>
        public static AddOnSpecificationModel GetAddOnSpecification(string addOnPath, string addOnName)
        {
            // The specification is expected as "<Name>.wespec" at the root of the install folder.
            var specificationFile = Path.Combine(addOnPath, addOnName + ".wespec");
            if (File.Exists(specificationFile))
            {
                using (var fileStream = File.OpenRead(specificationFile))
                {
                    try
                    {
                        return GetAddOnSpecification(fileStream, addOnName);
                    }
                    catch
                    {
                        System.Diagnostics.Trace.TraceInformation($"The add-on specification file {specificationFile} can not be deserialized.");
                    }
                }
            }

            throw new InvalidOperationException($"This Evergine add-on specification file {specificationFile} can not be loaded.");
        }

        /// <summary>
        /// Helper method for get the add-on specification from yaml file.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        /// <param name="addOnName">Add-on name.</param>
        public static AddOnSpecificationModel GetAddOnSpecification(Stream stream, string addOnName)
        {
            SerializerSettings settings = new SerializerSettings();
            // Unknown keys in the YAML are ignored instead of failing the deserialization.
            settings.IgnoreUnmatchedProperties = true;

            Serializer serializer = new Serializer(settings);
            var addOnSpecification = (AddOnSpecificationModel)serializer.Deserialize(stream, typeof(AddOnSpecificationModel), null);
            // A specification without an Id takes the add-on name.
            if(string.IsNullOrEmpty(addOnSpecification.Id))
            {
                addOnSpecification.Id = addOnName;
            }

            return addOnSpecification;
        }
    }
}
