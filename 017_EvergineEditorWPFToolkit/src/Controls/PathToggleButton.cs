/*
 * A ToggleButton that adds five bindable dependency properties: a path Style for the checked state
 * and one for the unchecked state, a tooltip string for each state, and a MultiTooltip flag. The
 * class has no logic of its own. Nothing here reads these values or switches between them when
 * IsChecked changes, so they take effect only where something binds to them.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    public class PathToggleButton : ToggleButton
    {
        /// <summary>
        /// Registered without metadata, like the other four, so both styles and both tooltips
        /// default to null and MultiTooltip defaults to false. System.Windows.Style is the same
        /// type as the Style used by the wrapper properties below.
        /// </summary>
        public static readonly DependencyProperty PathStyleOnProperty = DependencyProperty.Register(
          nameof(PathStyleOn),
          typeof(System.Windows.Style),
          typeof(PathToggleButton));

        public static readonly DependencyProperty PathStyleOffProperty = DependencyProperty.Register(
          nameof(PathStyleOff),
          typeof(System.Windows.Style),
          typeof(PathToggleButton));

        public static readonly DependencyProperty OffTooltipProperty = DependencyProperty.Register(
          nameof(OffTooltip),
          typeof(string),
          typeof(PathToggleButton));

        public static readonly DependencyProperty OnTooltipProperty = DependencyProperty.Register(
          nameof(OnTooltip),
          typeof(string),
          typeof(PathToggleButton));

        public static readonly DependencyProperty MultiTooltipProperty = DependencyProperty.Register(
          nameof(MultiTooltip),
          typeof(bool),
          typeof(PathToggleButton));

        public bool MultiTooltip
        {
            get { return (bool)this.GetValue(MultiTooltipProperty); }
            set { this.SetValue(MultiTooltipProperty, value); }
        }
        public string OnTooltip
        {
            get { return (string)this.GetValue(OnTooltipProperty); }
            set { this.SetValue(OnTooltipProperty, value); }
        }

        public string OffTooltip
        {
            get { return (string)this.GetValue(OffTooltipProperty); }
            set { this.SetValue(OffTooltipProperty, value); }
        }
        public Style PathStyleOn
        {
            get { return (Style)this.GetValue(PathStyleOnProperty); }
            set { this.SetValue(PathStyleOnProperty, value); }
        }

        public Style PathStyleOff
        {
            get { return (Style)this.GetValue(PathStyleOffProperty); }
            set { this.SetValue(PathStyleOffProperty, value); }
        }
    }
}
