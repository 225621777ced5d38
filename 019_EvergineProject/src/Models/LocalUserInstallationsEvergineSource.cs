/*
 * Lists add-ons already installed under the user's profile, in a hidden .evergine directory whose
 * packages subfolder holds one folder per add-on and one subfolder per version. It only enumerates
 * add-ons: listing versions and both download methods throw NotSupportedException. Each add-on is
 * reported as name.version together with metadata read from its version folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Project.Models
{
    public class LocalUserInstallationsEvergineSource : EvergineSource
    {
        private readonly string baseVersionInstallPath;

        public LocalUserInstallationsEvergineSource()
        {
            this.baseVersionInstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".evergine");
            if (!Directory.Exists(this.baseVersionInstallPath))
            {
                // The hidden attribute is set only when the directory is created here, not on an
                // existing one.
                Directory.CreateDirectory(this.baseVersionInstallPath).Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }

            this.baseVersionInstallPath = Path.Combine(this.baseVersionInstallPath, "packages");
            // CreateDirectory does nothing when packages already exists, so construction can be
            // repeated.
            Directory.CreateDirectory(this.baseVersionInstallPath);
        }

        public string BaseVersionInstallPath => this.baseVersionInstallPath;

        public override Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        public override Task DownloadAddOnAsync(FileStream stream, string package, IProgress<DownloadReport> downloadProgress)
        {
            throw new NotSupportedException();
        }

        public override Task DownloadVersionAsync(FileStream stream, string version, IProgress<DownloadReport> downloadProgress)
        {
            throw new NotSupportedException();
        }

        public override Task<IEnumerable<(string Name, EvergineAddOnMetadata Metadata)>> GetAvailableAddOnsAsync()
        {
            // The top-level directory list is read now, but the inner scans and metadata reads are
            // deferred and repeat on each enumeration of the result.
            var availableAddOns = Directory.GetDirectories(this.baseVersionInstallPath)
                .SelectMany(x => Directory.GetDirectories(x))
                .Select(x =>
                {
                    var addOnName = Path.GetFileName(Path.GetDirectoryName(x));
                    var versionDirectory = Path.GetFileName(x);
                    var addOnMetadata = this.ExtractMetadata(addOnName, versionDirectory, x);
                    // For packages\Foo\1.0.0 this yields Foo.1.0.0.
                    return (AddOnName: addOnName + '.' + versionDirectory, AddOnMetadata: addOnMetadata);
                });

            return Task.FromResult(availableAddOns);
        }

        public override Task<IEnumerable<string>> GetAvailableVersionsAsync()
        {
            throw new NotSupportedException();
        }

        private EvergineAddOnMetadata ExtractMetadata(string packageName, string packageVersion, string specsFilePath)
        {
            EvergineAddOnMetadata metadata = null;
            try
            {
                var addOnSpecifications = EvergineAddOn.GetAddOnSpecification(specsFilePath, packageName);
                metadata = AddOnSpecificationModel.ConvertTo(addOnSpecifications);
            }
            catch
            {
                // Failure is only traced; the add-on is still listed with null metadata.
                Trace.TraceWarning($"Could not extract metadata for cached add-on '{packageName}.{packageVersion}'");
            }

            return metadata;
        }
    }
}
