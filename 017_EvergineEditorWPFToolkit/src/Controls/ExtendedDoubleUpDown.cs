/*
 * Extends NumericUpDownLib's DoubleUpDown by passing text formatting, increase/decrease and
 * property-change handling to a shared ExtendedUpDownShared<double>. Through the explicit
 * IUpDownControl members, that helper can reach the template's text box, protected state and the
 * base implementations. The helper is created in OnApplyTemplate. Until then, FormatText and
 * property-change forwarding do nothing beyond the base property handling.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NumericUpDownLib;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    public class ExtendedDoubleUpDown : DoubleUpDown, IUpDownControl<double>, IUpDownControl
    {
        /// <summary>
        /// Both key lists default to an empty array.
        /// </summary>
        public static readonly DependencyProperty MouseWheelKeyProperty =
            DependencyProperty.Register(nameof(MouseWheelKeys), typeof(Key[]), typeof(ExtendedDoubleUpDown), new FrameworkPropertyMetadata(Array.Empty<Key>()));

        public static readonly DependencyProperty MouseDraggingKeysProperty =
            DependencyProperty.Register(nameof(MouseDraggingKeys), typeof(Key[]), typeof(ExtendedDoubleUpDown), new FrameworkPropertyMetadata(Array.Empty<Key>()));

        /// <summary>
        /// Created fresh on each template application, and given this control as its
        /// IUpDownControl.
        /// </summary>
        private ExtendedUpDownShared<double> sharedLogic;

        public Key[] MouseWheelKeys
        {
            get => (Key[])GetValue(MouseWheelKeyProperty);
            set => SetValue(MouseWheelKeyProperty, value);
        }

        public Key[] MouseDraggingKeys
        {
            get => (Key[])GetValue(MouseDraggingKeysProperty);
            set => SetValue(MouseDraggingKeysProperty, value);
        }

        bool IUpDownControl.UserInput { get => this.UserInput; set => this.UserInput = value; }

        double IUpDownControl<double>.Value => Value;

        public override void OnApplyTemplate()
        {
            // Created before base.OnApplyTemplate, so any FormatText or property change raised
            // while the base applies the template already reaches the helper.
            this.sharedLogic = new ExtendedUpDownShared<double>(this);
            base.OnApplyTemplate();
        }

        TextBox IUpDownControl.GetInnerTextBox()
        {
            // Returns null if the template has no TextBox named PART_TextBox.
            return (GetTemplateChild("PART_TextBox") as TextBox);
        }

        void IUpDownControl.InvokeBaseFormatText(string text, bool formatNumber)
        {
            // Calls the base method directly, skipping this class's override. This lets the helper
            // fall back to default behaviour without calling back into itself.
            base.FormatText(text, formatNumber);
        }

        void IUpDownControl.InvokeBaseOnIncrease()
        {
            base.OnIncrease();
        }

        void IUpDownControl.InvokeBaseOnDecrease()
        {
            base.OnDecrease();
        }

        protected override void FormatText(string text, bool formatNumber = true)
        {
            // The null-conditional drops formatting requests that arrive before a template is
            // applied.
            this.sharedLogic?.FormatText(text, formatNumber);
        }

        protected override void OnIncrease()
        {
            this.sharedLogic.OnIncrease();
        }

        protected override void OnDecrease()
        {
            this.sharedLogic.OnDecrease();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handles the change first, so the helper sees the control's updated state.
            base.OnPropertyChanged(e);

            this.sharedLogic?.OnPropertyChanged(e);
        }

        NumberStyles IUpDownControl.NumberStyle => this.NumberStyle;

        bool IUpDownControl.IsMouseDragEnabled { get => this.IsMouseDragEnabled; set => this.IsMouseDragEnabled = value; }
    }
}
