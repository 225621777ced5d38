/*
 * The long-valued counterpart of ExtendedDoubleUpDown, sending formatting and increase/decrease
 * through ExtendedUpDownShared<long>. The helper is created when the template is applied. Unlike
 * the double version, this class does not forward property changes to it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NumericUpDownLib;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    public class ExtendedLongUpDown : LongUpDown, IUpDownControl<long>, IUpDownControl
    {
        public static readonly DependencyProperty MouseWheelKeyProperty =
            DependencyProperty.Register(nameof(MouseWheelKeys), typeof(Key[]), typeof(ExtendedLongUpDown), new FrameworkPropertyMetadata(Array.Empty<Key>()));

        public static readonly DependencyProperty MouseDraggingKeysProperty =
            DependencyProperty.Register(nameof(MouseDraggingKeys), typeof(Key[]), typeof(ExtendedLongUpDown), new FrameworkPropertyMetadata(Array.Empty<Key>()));

        /// <summary>
        /// Created on each template application and bound to this control.
        /// </summary>
        private ExtendedUpDownShared<long> sharedLogic;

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

        long IUpDownControl<long>.Value => Value;

        public override void OnApplyTemplate()
        {
            // Created before base.OnApplyTemplate so that formatting raised during template
            // application already has the helper.
            this.sharedLogic = new ExtendedUpDownShared<long>(this);
            base.OnApplyTemplate();
        }

        TextBox IUpDownControl.GetInnerTextBox()
        {
            // Null when the template has no PART_TextBox of type TextBox.
            return (GetTemplateChild("PART_TextBox") as TextBox);
        }

        void IUpDownControl.InvokeBaseFormatText(string text, bool formatNumber)
        {
            // Uses base to run LongUpDown's own formatting and skip the override below.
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
            // Formatting requests that arrive before the template exists are dropped.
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

        NumberStyles IUpDownControl.NumberStyle => this.NumberStyle;

        bool IUpDownControl.IsMouseDragEnabled { get => this.IsMouseDragEnabled; set => this.IsMouseDragEnabled = value; }
    }
}
