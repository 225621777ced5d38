/*
 * Data holder pairing a project path with the time it was last accessed.
 */
using System;

namespace Evergine.Editor.Launcher.Models
{
    public class RecentProject
    {
        public string Path { get; set; }

        public DateTimeOffset LastAccess { get; set; }
    }
}
