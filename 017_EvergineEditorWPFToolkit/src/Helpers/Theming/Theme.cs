using System;

namespace Evergine.Editor.WPF.Toolkit.Helpers.Theming
{
    /// <summary>
    /// A named resource dictionary, loaded from Source.
    /// </summary>
    public class Theme
    {
        public Theme(string name, Uri source)
        {
            this.Name = name;
            this.Source = source;
        }

        public string Name { get; }

        public Uri Source { get; }
    }
}
