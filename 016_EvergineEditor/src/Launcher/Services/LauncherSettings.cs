/*
 * Gives typed launcher settings on top of a string-keyed dictionary that is passed in. Each
 * property getter reads its own name as the key and falls back to a default when the key is
 * absent. Each setter goes through UpdateValue, which gets the key from CallerMemberName, ignores
 * values that have not changed and raises SettingChanged.
 */
namespace Evergine.Editor.Launcher.Services
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class LauncherSettings
    {
        /// <summary>
        /// The caller's dictionary is stored as passed, so every setter writes straight into it.
        /// </summary>
        private readonly IDictionary<string, object> settings;
        public LauncherSettings(IDictionary<string, object> settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// General
        /// </summary>
        public string LauncherTheme
        {
            // The key is the property name, so renaming a property makes values saved under the
            // old name invisible.
            get => this.GetValueOrDefault(nameof(this.LauncherTheme), "Dark");
            set => this.UpdateValue(value);
        }

        public string RecentFiles
        {
            get => this.GetValueOrDefault(nameof(this.RecentFiles), string.Empty);
            set => this.UpdateValue(value);
        }

        public string Sources
        {
            get => this.GetValueOrDefault(nameof(this.Sources), string.Empty);
            set => this.UpdateValue(value);
        }

        public bool UpgradeSettings
        {
            get => this.GetValueOrDefault(nameof(this.UpgradeSettings), true);
            set => this.UpdateValue(value);
        }

        public bool AutoUpdateLauncher
        {
            get => this.GetValueOrDefault(nameof(this.AutoUpdateLauncher), true);
            set => this.UpdateValue(value);
        }

        /// <summary>
        /// Project creation
        /// </summary>
        public bool IncludeGitIgnore
        {
            get => this.GetValueOrDefault(nameof(this.IncludeGitIgnore), true);
            set => this.UpdateValue(value);
        }

        public event EventHandler SettingChanged;

        /// <summary>
        /// A null name returns false and raises no event. An empty name stores nothing but still
        /// raises SettingChanged. Any other name stores the value and raises the event only when
        /// the value differs.
        /// </summary>
        protected bool UpdateValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (propertyName == null)
            {
                return false;
            }

            if (propertyName != string.Empty)
            {
                if (this.settings.ContainsKey(propertyName))
                {
                    // The stored object is cast to T before comparing. For example, setting
                    // LauncherTheme to "Dark" while "Dark" is stored returns false and fires no
                    // event.
                    if (EqualityComparer<T>.Default.Equals((T)this.settings[propertyName], value))
                    {
                        return false;
                    }
                }

                this.settings[propertyName] = value;
            }

            this.SettingChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Used for value types. Enums are parsed from the stored value's text, so both names and
        /// numbers work; other types are unboxed directly.
        /// </summary>
        private TValue GetValueOrDefault<TValue>(string key, TValue defaultValue)
            where TValue : struct
        {
            var result = defaultValue;
            if (this.settings.ContainsKey(key))
            {
                if (typeof(TValue).IsEnum)
                {
                    Enum.TryParse(this.settings[key].ToString(), out result);
                }
                else
                {
                    // Direct unboxing, so a bool setting has to be stored as a boolean object, not
                    // as text.
                    result = (TValue)this.settings[key];
                }
            }

            return result;
        }

        /// <summary>
        /// String properties use this overload because the struct constraint on the generic one
        /// excludes string.
        /// </summary>
        private string GetValueOrDefault(string key, string defaultValue)
        {
            var result = defaultValue;
            if (this.settings.ContainsKey(key))
            {
                result = (string)this.settings[key];
            }

            return result;
        }
    }
}
