using System.Windows;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Selectors
{
    /// <summary>
    /// Template selector to define the template of a Project with a different DataTemplate.
    /// </summary>
    public class ProjectPlatformTemplateSelector : DataTemplateSelector
    {
        private const string GroupedProfilesSeparator = "#";

        /// <summary>
        /// Gets or sets the Windows DataTemplate
        /// </summary>
        public DataTemplate WindowsDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Linux DataTemplate.
        /// </summary>
        public DataTemplate LinuxDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the MacOS DataTemplate.
        /// </summary>
        public DataTemplate MacosDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the iOS DataTemplate.
        /// </summary>
        public DataTemplate IosDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Android DataTemplate.
        /// </summary>
        public DataTemplate AndroidDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the UWP DataTemplate.
        /// </summary>
        public DataTemplate UwpDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Mixed Reality DataTemplate.
        /// </summary>
        public DataTemplate MixedRealityDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Desktop DataTemplate.
        /// </summary>
        public DataTemplate DesktopDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Web DataTemplate.
        /// </summary>
        public DataTemplate WebDataTemplate
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets or sets the WebReact DataTemplate..
        /// </summary>
        public DataTemplate ReactDataTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the default DataTemplate.
        /// </summary>
        public DataTemplate DefaultDataTemplate
        {
            get;
            set;
        }

        /// <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item is a name such as "Group#UWP.MixedReality". The text before the first '.'
            // picks the platform and the text after it picks the renderer. Items that are not
            // strings go to the base selector.
            if (item is string platform)
            {
                // Split always yields at least one token, so platformName is set. "Android" gives
                // platform "Android" and a null renderer, and tokens after the second are ignored.
                var tokens = platform.Split('.');
                string platformName = tokens.Length >= 1 ? tokens[0] : null;
                string rendererName = tokens.Length >= 2 ? tokens[1] : null;

                DataTemplate selectedTemplate;

                // If the string contains a separator #, then retrieves the string after the last separator
                var separatorIndex = platformName.LastIndexOf(ProjectPlatformTemplateSelector.GroupedProfilesSeparator);
                // Only the text after the last '#' counts, so "A#B#iOS" becomes "iOS". The search
                // runs on the platform part only, so a '#' in the renderer part has no effect. A
                // trailing '#' leaves an empty name, which falls to DefaultDataTemplate.
                if (separatorIndex != -1)
                {
                    platformName = platformName.Substring(separatorIndex + 1, platformName.Length - separatorIndex - 1);
                }

                // Matching is exact and case-sensitive, so "windows" gets DefaultDataTemplate. A
                // template property left unset makes the selector return null for its platforms.
                switch (platformName)
                {
                    case "Windows":
                    case "WinUI":
                        selectedTemplate = this.WindowsDataTemplate;
                        break;
                    case "Android":
                        selectedTemplate = this.AndroidDataTemplate;
                        break;
                    case "iOS":
                        selectedTemplate = this.IosDataTemplate;
                        break;
                    case "Linux":
                        selectedTemplate = this.LinuxDataTemplate;
                        break;
                    case "MacOS":
                        selectedTemplate = this.MacosDataTemplate;
                        break;
                    case "UWP":
                        // Only UWP looks at the renderer. "UWP.MixedReality" gets
                        // MixedRealityDataTemplate, and any other UWP renderer gets
                        // UwpDataTemplate.
                        if (rendererName == "MixedReality")
                        {
                            selectedTemplate = this.MixedRealityDataTemplate;
                        }
                        else
                        {
                            selectedTemplate = this.UwpDataTemplate;
                        }

                        break;
                    case "Desktop":
                    case "Undefined":
                        selectedTemplate = this.DesktopDataTemplate;
                        break;
                    case "Web":
                    case "Web1":
                        selectedTemplate = this.WebDataTemplate;
                        break;
                    case "WebReact":
                         selectedTemplate = this.ReactDataTemplate;
                        break;
                    // Quest and WebXR reuse the mixed-reality template rather than a template of
                    // their own.
                    case "Quest":
                    case "WebXR":
                        selectedTemplate = this.MixedRealityDataTemplate;
                        break;
                    default:
                        selectedTemplate = this.DefaultDataTemplate;
                        break;
                }

                return selectedTemplate;
            }
            else
            {
                return base.SelectTemplate(item, container);
            }
        }
    }
}
