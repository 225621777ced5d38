using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Evergine.Editor.WPF.Toolkit.Localization
{
    /// <summary>
    /// Looks strings up in the registered resource managers, the first registered first.
    /// </summary>
    public static class Localizer
    {
        private static readonly List<ResourceManager> Managers = new List<ResourceManager>();

        public static void Register(ResourceManager resourceManager)
        {
            if (!Managers.Contains(resourceManager))
            {
                Managers.Add(resourceManager);
            }
        }

        /// <summary>
        /// Returns the string for the current UI culture, or the key itself when no manager has it.
        /// </summary>
        public static string GetString(string key)
        {
            foreach (var manager in Managers)
            {
                var value = manager.GetString(key, CultureInfo.CurrentUICulture);
                if (value != null)
                {
                    return value;
                }
            }

            return key;
        }
    }
}
