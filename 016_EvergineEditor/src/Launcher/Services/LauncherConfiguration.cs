namespace Evergine.Editor.Launcher.Services
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;

    /// <summary>
    /// The launcher's per-user folder (logs and settings) and its settings, kept as JSON in
    /// settings.json there and written back on every change.
    /// </summary>
    public class LauncherConfiguration
    {
        private const string SettingsFileName = "settings.json";

        private readonly string settingsFile;
        private readonly Dictionary<string, object> values;

        public LauncherConfiguration()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".evergine", "Launcher"))
        {
        }

        public LauncherConfiguration(string folderPath)
        {
            this.FolderPath = folderPath;
            Directory.CreateDirectory(this.FolderPath);
            this.settingsFile = Path.Combine(this.FolderPath, SettingsFileName);
            this.values = this.Load();
            this.Settings = new LauncherSettings(this.values);
            this.Settings.SettingChanged += (s, e) => this.Save();
        }

        /// <summary>
        /// Gets the launcher's folder in the user profile.
        /// </summary>
        public string FolderPath { get; }

        public LauncherSettings Settings { get; }

        /// <summary>
        /// A missing or unreadable file starts from the defaults.
        /// </summary>
        private Dictionary<string, object> Load()
        {
            try
            {
                if (File.Exists(this.settingsFile))
                {
                    var stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(this.settingsFile));
                    if (stored != null)
                    {
                        return stored;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException || ex is UnauthorizedAccessException)
            {
                System.Diagnostics.Trace.TraceWarning($"Launcher settings could not be read: {ex.Message}");
            }

            return new Dictionary<string, object>();
        }

        private void Save()
        {
            File.WriteAllText(this.settingsFile, JsonConvert.SerializeObject(this.values, Formatting.Indented));
        }
    }
}
