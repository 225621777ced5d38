/*
 * Plain data holder describing a downloadable release by its name, URL, size, MD5 checksum and
 * version.
 */
using System;

namespace Evergine.Editor.Launcher.Models
{
    public class EvergineRelease
    {
        public string Name { get; set; }

        public string URL { get; set; }

        public int Size { get; set; }

        public string MD5 { get; set; }

        public Version Version { get; set; }
    }
}
