using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Typhoon
{
    /// <summary>
    /// Members of newer runtimes that the viewer calls and netstandard2.0 lacks, written over what
    /// netstandard2.0 has.
    /// </summary>
    internal static class NetStandardPolyfills
    {
        extension(Math)
        {
            public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
        }

        extension(Path)
        {
            public static string GetRelativePath(string relativeTo, string path)
            {
                var comparison = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                string[] from = Path.GetFullPath(relativeTo).Split(separators, StringSplitOptions.RemoveEmptyEntries);
                string fullPath = Path.GetFullPath(path);
                string[] to = fullPath.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                if (!string.Equals(Path.GetPathRoot(Path.GetFullPath(relativeTo)), Path.GetPathRoot(fullPath), comparison))
                {
                    return fullPath;
                }

                int common = 0;
                while (common < from.Length && common < to.Length && string.Equals(from[common], to[common], comparison))
                {
                    common++;
                }

                var parts = new List<string>();
                for (int i = common; i < from.Length; i++)
                {
                    parts.Add("..");
                }

                for (int i = common; i < to.Length; i++)
                {
                    parts.Add(to[i]);
                }

                return parts.Count == 0 ? "." : string.Join(Path.DirectorySeparatorChar.ToString(), parts);
            }
        }
    }
}
