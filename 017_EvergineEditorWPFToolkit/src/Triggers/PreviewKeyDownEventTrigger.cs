/*
 * Runs a XAML trigger's actions when a PreviewKeyDown event carries a chosen key and modifier. It
 * matches the way the KeyDown trigger works, but it listens to the tunnelling event, which reaches
 * the element before KeyDown does. OnEvent ignores the event while IsDisabled is set. Otherwise
 * ExecutePreviewKeyDown checks the key, the visibility of VisibleElement and the modifier, then
 * invokes the actions.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows.Input;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Triggers
{
    public class PreviewKeyDownEventTrigger : Microsoft.Xaml.Behaviors.EventTrigger
    {
        public PreviewKeyDownEventTrigger()
            : base("PreviewKeyDown")
        {
        }

        /// <summary>
        /// With Key left null the comparison below is never true, so no action runs.
        /// </summary>
        public Key? Key
        {
            get;
            set;
        }

        public bool IsDisabled
        {
            get { return (bool)this.GetValue(IsDisabledProperty); }
            set { this.SetValue(IsDisabledProperty, value); }
        }

        public ModifierKeys? Modifier
        {
            get;
            set;
        }

        /// <summary>
        /// When VisibleElement is set, the shortcut only works while that element is visible, such
        /// as while a given panel is shown.
        /// </summary>
        public UIElement VisibleElement
        {
            get { return (UIElement)this.GetValue(VisibleElementProperty); }
            set { this.SetValue(VisibleElementProperty, value); }
        }

        public static readonly DependencyProperty VisibleElementProperty = DependencyProperty.Register("VisibleElement", typeof(UIElement), typeof(PreviewKeyDownEventTrigger), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDisabledProperty = DependencyProperty.Register("IsDisabled", typeof(bool), typeof(PreviewKeyDownEventTrigger), new PropertyMetadata(false));

        protected override void OnEvent(EventArgs eventArgs)
        {
            if (this.IsDisabled)
            {
                return;
            }

            this.ExecutePreviewKeyDown(eventArgs);
        }

        private void ExecutePreviewKeyDown(EventArgs eventArgs)
        {
            if (eventArgs is KeyEventArgs keyEventArgs && keyEventArgs.Key == this.Key && (this.VisibleElement == null || this.VisibleElement.IsVisible == true))
            {
                // Extra modifiers do not block a match: with Modifier set to Control, pressing
                // Ctrl+Alt passes, because HasFlag only needs the Control bit.
                var isModifierActivated = !this.Modifier.HasValue || keyEventArgs.KeyboardDevice.Modifiers.HasFlag(this.Modifier);
                if (isModifierActivated)
                {
                    this.InvokeActions(eventArgs);

                    // Preview and bubbling key events share their event data, so handling it here
                    // also stops ordinary KeyDown handlers from running.
                    keyEventArgs.Handled = true;
                }
            }
        }
    }
}
