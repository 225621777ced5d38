using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Typhoon.Features.UI
{
    /// <summary>
    /// Data kept between runs (recent files, window size), stored as JSON in the user's
    /// application data folder.
    /// </summary>
    public class AppDataService
    {
        public uint ScreenWidth { get; set; }

        public uint ScreenHeight { get; set; }

        /// <summary>
        /// Oldest first: the front is dropped when the list is full.
        /// </summary>
        public Queue<string> RecentFiles { get; set; } = new Queue<string>();

        public static string GetAppDataFilePath()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Typhoon");
            return Path.Combine(folder, "appdata.json");
        }

        /// <summary>
        /// Drops the recent files that no longer exist and the repeated ones.
        /// </summary>
        public void CleanUpRecentFiles()
        {
            this.RecentFiles = new Queue<string>((this.RecentFiles ?? new Queue<string>()).Where(File.Exists).Distinct());
        }

        public void RemoveFromRecentFiles(string filePath)
        {
            this.RecentFiles = new Queue<string>(this.RecentFiles.Where(f => f != filePath));
        }

        public void Save()
        {
            var path = GetAppDataFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(this));
        }
    }
}
