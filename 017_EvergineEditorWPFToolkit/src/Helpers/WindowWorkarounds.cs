using System.Windows;

namespace Evergine.Editor.WPF.Toolkit.Helpers
{
    public static class WindowWorkarounds
    {
        /// <summary>
        /// A window without system chrome covers the taskbar when maximized; limiting its maximum
        /// size to the primary screen's work area keeps the taskbar visible.
        /// </summary>
        public static void Apply(Window window)
        {
            window.MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
            window.MaxWidth = SystemParameters.MaximizedPrimaryScreenWidth;
        }
    }
}
