/*
 * Reports the application and engine assembly versions and compares version strings.
 * GetTyphoonVersion appends a -debug or -demo suffix chosen by IsDebug, and CompareVersions strips
 * any hyphen suffix before comparing.
 */
using System;

namespace Typhoon.Features.Versioning
{
    public class VersioningService
    {
        /// <summary>
        /// Read on every GetTyphoonVersion call, so changing it affects later results.
        /// </summary>
        public bool IsDebug;

        public string GetTyphoonVersion()
        {
            var assemblyVersion = typeof(MyApplication).Assembly.GetName().Version.ToString();
            if (IsDebug)
            {
                assemblyVersion += "-debug";
            }else
            {
                assemblyVersion += "-demo";
            }

            return assemblyVersion;
        }

        public string GetEvergineVersion()
        {
            return typeof(Evergine.Framework.Application).Assembly.GetName().Version.ToString();
        }

        public VersionComparison CompareVersions(string ownVersion, string checkVersion)
        {
            var currentVersion = Version.Parse(ownVersion.Split('-')[0]);
            var versionToCheck = Version.Parse(checkVersion.Split('-')[0]);

            int versionComparison = currentVersion.CompareTo(versionToCheck);
            if (versionComparison > 0)
            {
                return VersionComparison.Newer;
            }
            else if (versionComparison < 0)
            {
                return VersionComparison.Older;
            }
            else
            {
                return VersionComparison.Same;
            }
        }
    }
}
