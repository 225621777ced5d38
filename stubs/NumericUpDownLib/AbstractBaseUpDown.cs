// working replacement: numeric up/down boxes (DoubleUpDown, LongUpDown) with text entry, arrow keys, wheel, buttons and mouse drag.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace NumericUpDownLib
{
    /// <summary>
    /// Holds a numeric Value between MinValue and MaxValue, shown in the PART_TextBox of its
    /// template. Typing sets UserInput; Enter or leaving the box parses the text into Value.
    /// Up/Down keys, the mouse wheel, the two buttons and a horizontal drag (when
    /// IsMouseDragEnabled) step Value by StepSize through OnIncrease/OnDecrease.
    /// </summary>
    public abstract class AbstractBaseUpDown<T> : Control
        where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(T), typeof(AbstractBaseUpDown<T>), new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register(nameof(MinValue), typeof(T), typeof(AbstractBaseUpDown<T>), new FrameworkPropertyMetadata(default(T)));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register(nameof(MaxValue), typeof(T), typeof(AbstractBaseUpDown<T>), new FrameworkPropertyMetadata(default(T)));

        public static readonly DependencyProperty StepSizeProperty =
            DependencyProperty.Register(nameof(StepSize), typeof(T), typeof(AbstractBaseUpDown<T>), new FrameworkPropertyMetadata(default(T)));

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register(nameof(FormatString), typeof(string), typeof(AbstractBaseUpDown<T>), new FrameworkPropertyMetadata(string.Empty, (d, e) => ((AbstractBaseUpDown<T>)d).FormatText(((AbstractBaseUpDown<T>)d).FormatValue())));

        public static readonly DependencyProperty IsMouseDragEnabledProperty =
            DependencyProperty.Register(nameof(IsMouseDragEnabled), typeof(bool), typeof(AbstractBaseUpDown<T>), new FrameworkPropertyMetadata(true));

        private const double DragPixelsPerStep = 5;

        private TextBox textBox;
        private Point? dragStart;

        protected AbstractBaseUpDown()
        {
            // The template is set as a local value, so it outranks any Template set by a Style;
            // the library takes its template from its default style instead, which a Style can
            // replace.
            this.Template = CreateTemplate();
        }

        public T Value
        {
            get => (T)this.GetValue(ValueProperty);
            set => this.SetValue(ValueProperty, value);
        }

        public T MinValue
        {
            get => (T)this.GetValue(MinValueProperty);
            set => this.SetValue(MinValueProperty, value);
        }

        public T MaxValue
        {
            get => (T)this.GetValue(MaxValueProperty);
            set => this.SetValue(MaxValueProperty, value);
        }

        public T StepSize
        {
            get => (T)this.GetValue(StepSizeProperty);
            set => this.SetValue(StepSizeProperty, value);
        }

        public string FormatString
        {
            get => (string)this.GetValue(FormatStringProperty);
            set => this.SetValue(FormatStringProperty, value);
        }

        public bool IsMouseDragEnabled
        {
            get => (bool)this.GetValue(IsMouseDragEnabledProperty);
            set => this.SetValue(IsMouseDragEnabledProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the text box holds typed text not yet turned into Value.
        /// </summary>
        public bool UserInput { get; set; }

        public NumberStyles NumberStyle { get; set; } = NumberStyles.Any;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (this.textBox != null)
            {
                this.textBox.TextChanged -= this.TextBox_TextChanged;
                this.textBox.LostKeyboardFocus -= this.TextBox_LostKeyboardFocus;
            }

            this.textBox = this.GetTemplateChild("PART_TextBox") as TextBox;
            if (this.textBox != null)
            {
                this.textBox.TextChanged += this.TextBox_TextChanged;
                this.textBox.LostKeyboardFocus += this.TextBox_LostKeyboardFocus;
                this.FormatText(this.FormatValue());
            }

            if (this.GetTemplateChild("PART_IncreaseButton") is ButtonBase increase)
            {
                increase.Click += (s, e) => this.OnIncrease();
            }

            if (this.GetTemplateChild("PART_DecreaseButton") is ButtonBase decrease)
            {
                decrease.Click += (s, e) => this.OnDecrease();
            }
        }

        /// <summary>
        /// Puts text into the text box; with formatNumber the text is parsed and written back in
        /// FormatString, and text that does not parse is left as typed.
        /// </summary>
        protected virtual void FormatText(string text, bool formatNumber = true)
        {
            if (this.textBox == null)
            {
                return;
            }

            if (formatNumber && this.TryParse(text, out var value))
            {
                text = this.ToText(value, this.FormatString);
            }

            // Setting Text raises TextChanged, which marks user input; formatted text is not.
            this.textBox.Text = text;
            this.UserInput = false;
        }

        protected virtual void OnIncrease()
        {
            this.Value = this.Add(this.Value, this.StepSize);
        }

        protected virtual void OnDecrease()
        {
            this.Value = this.Subtract(this.Value, this.StepSize);
        }

        protected abstract bool TryParse(string text, out T value);

        protected abstract string ToText(T value, string format);

        protected abstract T Add(T a, T b);

        protected abstract T Subtract(T a, T b);

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            switch (e.Key)
            {
                case Key.Up:
                    this.CommitText();
                    this.OnIncrease();
                    e.Handled = true;
                    break;
                case Key.Down:
                    this.CommitText();
                    this.OnDecrease();
                    e.Handled = true;
                    break;
                case Key.Enter:
                    this.CommitText();
                    e.Handled = true;
                    break;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (e.Delta > 0)
            {
                this.OnIncrease();
            }
            else if (e.Delta < 0)
            {
                this.OnDecrease();
            }

            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            this.dragStart = e.GetPosition(this);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (!this.dragStart.HasValue || e.LeftButton != MouseButtonState.Pressed || !this.IsMouseDragEnabled)
            {
                this.dragStart = null;
                return;
            }

            var position = e.GetPosition(this);
            var steps = (int)((position.X - this.dragStart.Value.X) / DragPixelsPerStep);
            for (int i = 0; i < Math.Abs(steps); i++)
            {
                if (steps > 0)
                {
                    this.OnIncrease();
                }
                else
                {
                    this.OnDecrease();
                }
            }

            if (steps != 0)
            {
                this.dragStart = position;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            this.dragStart = null;
        }

        private string FormatValue() => this.ToText(this.Value, this.FormatString);

        private void CommitText()
        {
            if (this.UserInput && this.textBox != null)
            {
                if (this.TryParse(this.textBox.Text, out var value))
                {
                    this.Value = value;
                }

                this.FormatText(this.FormatValue());
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UserInput = true;
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            this.CommitText();
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var control = (AbstractBaseUpDown<T>)d;
            var value = (T)baseValue;
            if (control.MinValue.CompareTo(control.MaxValue) >= 0)
            {
                return value;
            }

            if (value.CompareTo(control.MinValue) < 0)
            {
                return control.MinValue;
            }

            if (value.CompareTo(control.MaxValue) > 0)
            {
                return control.MaxValue;
            }

            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (AbstractBaseUpDown<T>)d;
            control.FormatText(control.FormatValue());
        }

        private static ControlTemplate CreateTemplate()
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            var textColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            var buttonsColumn = new FrameworkElementFactory(typeof(ColumnDefinition));
            buttonsColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
            grid.AppendChild(textColumn);
            grid.AppendChild(buttonsColumn);

            var text = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            grid.AppendChild(text);

            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(Grid.ColumnProperty, 1);
            var up = new FrameworkElementFactory(typeof(RepeatButton), "PART_IncreaseButton");
            up.SetValue(ContentControl.ContentProperty, "+");
            var down = new FrameworkElementFactory(typeof(RepeatButton), "PART_DecreaseButton");
            down.SetValue(ContentControl.ContentProperty, "-");
            buttons.AppendChild(up);
            buttons.AppendChild(down);
            grid.AppendChild(buttons);

            return new ControlTemplate(typeof(AbstractBaseUpDown<T>)) { VisualTree = grid };
        }
    }

    public class DoubleUpDown : AbstractBaseUpDown<double>
    {
        public DoubleUpDown()
        {
            this.MinValue = double.MinValue;
            this.MaxValue = double.MaxValue;
            this.StepSize = 1;
            this.NumberStyle = NumberStyles.Float | NumberStyles.AllowThousands;
        }

        protected override bool TryParse(string text, out double value) => double.TryParse(text, this.NumberStyle, CultureInfo.CurrentCulture, out value);

        protected override string ToText(double value, string format) => value.ToString(format, CultureInfo.CurrentCulture);

        protected override double Add(double a, double b) => a + b;

        protected override double Subtract(double a, double b) => a - b;
    }

    public class LongUpDown : AbstractBaseUpDown<long>
    {
        public LongUpDown()
        {
            this.MinValue = long.MinValue;
            this.MaxValue = long.MaxValue;
            this.StepSize = 1;
            this.NumberStyle = NumberStyles.Integer | NumberStyles.AllowThousands;
        }

        protected override bool TryParse(string text, out long value) => long.TryParse(text, this.NumberStyle, CultureInfo.CurrentCulture, out value);

        protected override string ToText(long value, string format) => value.ToString(format, CultureInfo.CurrentCulture);

        protected override long Add(long a, long b) => a > 0 && b > long.MaxValue - a ? long.MaxValue : a + b;

        protected override long Subtract(long a, long b) => a < 0 && b > a - long.MinValue ? long.MinValue : a - b;
    }
}
