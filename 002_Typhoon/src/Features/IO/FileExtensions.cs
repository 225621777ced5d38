/*
 * Builds lowercase extension lists from the member names of the import file-type enums, one list
 * per category plus a combined list, and exposes file-dialog filter strings and per-category
 * checks on path strings. Every check lowercases the path's extension with
 * GetExtensionWithoutPeriodToLower and looks it up in one of these lists. DownloadService uses the
 * combined list to decide whether a remote file may be imported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Typhoon.PlugIns;

namespace Typhoon.Features.IO
{
    /// <summary>
    /// Helpers for the file extensions supported by the application.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// The five category lists concatenated in constructor order; a name shared by two enums
        /// appears twice.
        /// </summary>
        public static readonly List<string> SupportedImportExtensions;
        public static readonly List<string> PointCloudImportExtensions;
        public static readonly List<string> BIMImportExtensions;
        public static readonly List<string> GaussianSplatImportExtensions;
        public static readonly List<string> ProjectImportExtensions;
        public static readonly List<string> SegmentationImportExtensions;

        /// <summary>
        /// Placed between patterns inside a filter, giving "*.a;*.b".
        /// </summary>
        private const string Separator = ";";

        /// <summary>
        /// Runs once before first use of the class; the category lists must be filled before they
        /// are appended into the combined list below.
        /// </summary>
        static FileExtensions()
        {
            PointCloudImportExtensions = GetStringsFromEnumerator<PointCloudImportFileType>();
            BIMImportExtensions = GetStringsFromEnumerator<BIMImportFileType>();
            GaussianSplatImportExtensions = GetStringsFromEnumerator<GaussianSplatFileType>();
            ProjectImportExtensions = GetStringsFromEnumerator<ProjectFileType>();
            SegmentationImportExtensions = GetStringsFromEnumerator<SegmentationImportFileType>();

            var supported = new List<string>();
            supported.AddRange(PointCloudImportExtensions);
            supported.AddRange(BIMImportExtensions);
            supported.AddRange(GaussianSplatImportExtensions);
            supported.AddRange(ProjectImportExtensions);
            supported.AddRange(SegmentationImportExtensions);
            SupportedImportExtensions = supported;
        }

        /// <summary>
        /// Builds a "description|patterns" filter from the combined list. The count check keeps a
        /// separator off the front, so ["las","e57"] gives "Supported Files
        /// (*.las;*.e57)|*.las;*.e57", and an empty list gives "Supported Files ()|".
        /// </summary>
        public static string GetOpenFilter()
        {
            string patterns = string.Empty;
            int count = 0;
            foreach (string extension in SupportedImportExtensions)
            {
                string separator = count == 0 ? string.Empty : Separator;
                patterns = patterns + separator + "*." + extension.ToLowerInvariant();
                count++;
            }

            return $"Supported Files ({patterns})|{patterns}";
        }

        /// <summary>
        /// Reads the export enum's values on each call rather than a cached list; an enum value's
        /// ToString gives its member name.
        /// </summary>
        public static string GetSavePointCloudFilter()
        {
            string patterns = string.Empty;
            int count = 0;
            foreach (object value in Enum.GetValues(typeof(PointCloudExportFileType)))
            {
                string separator = count == 0 ? string.Empty : Separator;
                patterns = patterns + separator + "*." + value.ToString()!.ToLowerInvariant();
                count++;
            }

            return $"Point Cloud Files ({patterns})|{patterns}";
        }

        /// <summary>
        /// Uses the same enum as the Gaussian splat import list, so save and import accept the same
        /// extensions.
        /// </summary>
        public static string GetSaveGaussianSplatFilter()
        {
            string patterns = string.Empty;
            int count = 0;
            foreach (object value in Enum.GetValues(typeof(GaussianSplatFileType)))
            {
                string separator = count == 0 ? string.Empty : Separator;
                patterns = patterns + separator + "*." + value.ToString()!.ToLowerInvariant();
                count++;
            }

            return $"Gaussian Splat Files ({patterns})|{patterns}";
        }

        /// <summary>
        /// For example "C:\data\Scan.PLY" gives ".PLY", then "PLY", then "ply"; a path without an
        /// extension gives an empty string, and TrimStart removes every leading dot.
        /// </summary>
        public static string GetExtensionWithoutPeriodToLower(string filePath)
        {
            return Path.GetExtension(filePath).TrimStart('.').ToLowerInvariant();
        }

        /// <summary>
        /// This and the following checks are extension methods on path strings; matching is
        /// case-insensitive because both sides are lowercase.
        /// </summary>
        public static bool IsProject(this string filePath)
        {
            string extension = GetExtensionWithoutPeriodToLower(filePath);
            return ProjectImportExtensions.Contains(extension);
        }

        public static bool IsPointCloud(this string filePath)
        {
            string extension = GetExtensionWithoutPeriodToLower(filePath);
            return PointCloudImportExtensions.Contains(extension);
        }

        public static bool IsBIM(this string filePath)
        {
            string extension = GetExtensionWithoutPeriodToLower(filePath);
            return BIMImportExtensions.Contains(extension);
        }

        public static bool IsGaussianSplatting(this string filePath)
        {
            string extension = GetExtensionWithoutPeriodToLower(filePath);
            return GaussianSplatImportExtensions.Contains(extension);
        }

        public static bool IsSegmentation(this string filePath)
        {
            string extension = GetExtensionWithoutPeriodToLower(filePath);
            return SegmentationImportExtensions.Contains(extension);
        }

        /// <summary>
        /// Returns the enum's member names lowercased, in Enum.GetNames order, so they compare
        /// directly with lowered extensions.
        /// </summary>
        private static List<string> GetStringsFromEnumerator<T>()
            where T : Enum
        {
            var names = new List<string>();
            foreach (string name in Enum.GetNames(typeof(T)))
            {
                names.Add(name.ToLowerInvariant());
            }

            return names;
        }
    }
}
