using System.Linq;
using System.Windows;

namespace Evergine.Editor.WPF.Toolkit.Helpers.Theming
{
    /// <summary>
    /// Puts theme dictionaries into the merged dictionaries of an application or element,
    /// replacing the ones an earlier call put there.
    /// </summary>
    public static class ThemeManager
    {
        public static void ApplyTheme(Application application, params Theme[] themes)
        {
            Apply(application.Resources, themes);
        }

        public static void ApplyTheme(FrameworkElement element, params Theme[] themes)
        {
            Apply(element.Resources, themes);
        }

        /// <summary>
        /// Themes are added in the given order, so later ones win for keys they share.
        /// </summary>
        private static void Apply(ResourceDictionary resources, Theme[] themes)
        {
            foreach (var old in resources.MergedDictionaries.OfType<ThemeDictionary>().ToList())
            {
                resources.MergedDictionaries.Remove(old);
            }

            foreach (var theme in themes.Where(t => t != null))
            {
                resources.MergedDictionaries.Add(new ThemeDictionary { Source = theme.Source });
            }
        }

        private class ThemeDictionary : ResourceDictionary
        {
        }
    }
}
