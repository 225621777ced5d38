/*
 * A XAML markup extension that resolves its Key once, when the XAML is loaded, through
 * Localizer.GetString.
 */
using System;
using System.Windows.Markup;

namespace Evergine.Editor.WPF.Toolkit.Localization
{
    /// <summary>
    /// XAML lookup of a Localizer string: {loc:Localize Key}.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LocalizeExtension : MarkupExtension
    {
        public LocalizeExtension()
        {
        }

        public LocalizeExtension(string key)
        {
            this.Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        /// <summary>
        /// A key that no registered manager has comes back as the key text itself.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => Localizer.GetString(this.Key);
    }
}
