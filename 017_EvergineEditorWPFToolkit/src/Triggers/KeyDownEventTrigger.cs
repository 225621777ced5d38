/*
 * Runs a XAML trigger's actions when a KeyDown event carries a chosen key and modifier. The base
 * EventTrigger listens for KeyDown on the associated element and calls OnEvent. While IsDisabled
 * is set, OnEvent ignores the event; otherwise ExecuteKeyDown checks the key, the visibility of
 * VisibleElement and the modifier, then invokes the actions and marks the event handled.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows.Input;
using System.Windows.Controls;

namespace Evergine.Editor.WPF.Toolkit.Triggers
{
    public class KeyDownEventTrigger : Microsoft.Xaml.Behaviors.EventTrigger
    {
        public KeyDownEventTrigger()
            : base("KeyDown")
        {
        }

        /// <summary>
        /// A null Key never equals a pressed key, so the trigger does nothing until Key is set.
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

        public UIElement VisibleElement
        {
            get { return (UIElement)this.GetValue(VisibleElementProperty); }
            set { this.SetValue(VisibleElementProperty, value); }
        }

        /// <summary>
        /// IsDisabled and VisibleElement are dependency properties so they can be bound, while Key
        /// and Modifier are plain properties.
        /// </summary>
        public static readonly DependencyProperty VisibleElementProperty = DependencyProperty.Register("VisibleElement", typeof(UIElement), typeof(KeyDownEventTrigger), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDisabledProperty = DependencyProperty.Register("IsDisabled", typeof(bool), typeof(KeyDownEventTrigger), new PropertyMetadata(false));

        protected override void OnEvent(EventArgs eventArgs)
        {
            if (this.IsDisabled)
            {
                return;
            }

            this.ExecuteKeyDown(eventArgs);
        }

        private void ExecuteKeyDown(EventArgs eventArgs)
        {
            if (eventArgs is KeyEventArgs keyEventArgs && keyEventArgs.Key == this.Key && (this.VisibleElement == null || this.VisibleElement.IsVisible == true))
            {
                // HasFlag only requires the Modifier bits to be down, so extra keys are allowed:
                // with Modifier set to Control, Ctrl+Shift still matches, and ModifierKeys.None
                // matches anything.
                var isModifierActivated = !this.Modifier.HasValue || keyEventArgs.KeyboardDevice.Modifiers.HasFlag(this.Modifier);
                if (isModifierActivated)
                {
                    this.InvokeActions(eventArgs);

                    // Marking the event handled keeps ordinary handlers further up the route from
                    // seeing this key press.
                    keyEventArgs.Handled = true;
                }
            }
        }
    }
}
