/*
 * Code-behind for the dialog window. Each constructor loads the markup, sets the Message and
 * Caption dependency properties, and picks which buttons and which icon are visible. Each button
 * click stores a MessageBoxResult and closes the window, so ShowDialog returns to a caller that
 * then reads Result. Button caption setters add an underscore prefix so the label gets an access
 * key. Only the constructor taking a button set without an image hooks SourceInitialized and
 * LayoutUpdated, which together shift Left and Top by half of a stored size difference so an
 * auto-sized window stays centred.
 */
using System.Windows;
using System.Windows.Input;

namespace Evergine.Editor.WPF.Toolkit.Controls.MessageBox
{
    public partial class CustomMessageBoxWindow
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption),
            typeof(string),
            typeof(CustomMessageBoxWindow),
            new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message),
            typeof(string),
            typeof(CustomMessageBoxWindow),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Set once the native window exists; the next LayoutUpdated then applies the centring
        /// shift and detaches itself.
        /// </summary>
        private bool arrangeRequired;
        /// <summary>
        /// Hold the value produced by CalculateDeltaSize; both start at zero.
        /// </summary>
        private double deltaWidth;
        private double deltaHeight;

        public CustomMessageBoxWindow(string message)
            : this(message, string.Empty, MessageBoxButton.OK)
        {
        }

        public CustomMessageBoxWindow(string message, string caption)
            : this(message, caption, MessageBoxButton.OK)
        {
        }

        /// <summary>
        /// The layout handlers are attached before InitializeComponent and before the window is
        /// shown, so they see its first layout passes.
        /// </summary>
        public CustomMessageBoxWindow(string message, string caption, MessageBoxButton button)
        {
            Helpers.WindowWorkarounds.Apply(this);

            this.SourceInitialized += this.Window_SourceInitialized;
            this.LayoutUpdated += this.Window_LayoutUpdated;

            this.InitializeComponent();
            this.Message = message;
            this.Caption = caption;

            this.IconContainer.Visibility = Visibility.Collapsed;
            this.DisplayButtons(button);
        }

        /// <summary>
        /// Shows an OK button and the given icon; this constructor and the next attach no layout
        /// handlers, so no centring shift is applied.
        /// </summary>
        public CustomMessageBoxWindow(string message, string caption, MessageBoxImage image)
        {
            Helpers.WindowWorkarounds.Apply(this);

            this.InitializeComponent();
            this.Message = message;
            this.Caption = caption;

            this.IconContainer.Visibility = Visibility.Visible;
            this.DisplayImage(image);
            this.DisplayButtons(MessageBoxButton.OK);
        }

        public CustomMessageBoxWindow(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Helpers.WindowWorkarounds.Apply(this);

            this.InitializeComponent();
            this.Message = message;
            this.Caption = caption;

            this.IconContainer.Visibility = Visibility.Visible;
            this.DisplayButtons(button);
            this.DisplayImage(image);
        }

        public string Caption
        {
            get { return (string)this.GetValue(CaptionProperty); }
            set { this.SetValue(CaptionProperty, value); }
        }

        public string Message
        {
            get { return (string)this.GetValue(MessageProperty); }
            set { this.SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// The getter returns the label content as text, including any underscore added by the
        /// setter, so setting "Save" reads back "_Save".
        /// </summary>
        public string OkButtonText
        {
            get
            {
                return this.Label_Ok.Content.ToString();
            }

            set
            {
                this.Label_Ok.Content = this.TryAddKeyboardAccellerator(value);
            }
        }

        public string CancelButtonText
        {
            get
            {
                return this.Label_Cancel.Content.ToString();
            }

            set
            {
                this.Label_Cancel.Content = this.TryAddKeyboardAccellerator(value);
            }
        }

        public string YesButtonText
        {
            get
            {
                return this.Label_Yes.Content.ToString();
            }

            set
            {
                this.Label_Yes.Content = this.TryAddKeyboardAccellerator(value);
            }
        }

        public string NoButtonText
        {
            get
            {
                return this.Label_No.Content.ToString();
            }

            set
            {
                this.Label_No.Content = this.TryAddKeyboardAccellerator(value);
            }
        }

        /// <summary>
        /// Stays at its default, MessageBoxResult.None, until a button handler sets it.
        /// </summary>
        public MessageBoxResult Result
        {
            get;
            set;
        }

        private void DisplayButtons(MessageBoxButton button)
        {
            // Only the three listed button sets are matched; MessageBoxButton.OK and any other
            // value fall to the default branch. In every branch, OK or Yes gets the focus request.
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                    this.Button_OK.Visibility = Visibility.Visible;
                    this.Button_OK.Focus();
                    this.Button_Cancel.Visibility = Visibility.Visible;
                    this.Button_Yes.Visibility = Visibility.Collapsed;
                    this.Button_No.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNo:
                    this.Button_Yes.Visibility = Visibility.Visible;
                    this.Button_Yes.Focus();
                    this.Button_No.Visibility = Visibility.Visible;
                    this.Button_OK.Visibility = Visibility.Collapsed;
                    this.Button_Cancel.Visibility = Visibility.Collapsed;
                    break;
                case MessageBoxButton.YesNoCancel:
                    this.Button_Yes.Visibility = Visibility.Visible;
                    this.Button_Yes.Focus();
                    this.Button_No.Visibility = Visibility.Visible;
                    this.Button_Cancel.Visibility = Visibility.Visible;
                    this.Button_OK.Visibility = Visibility.Collapsed;
                    break;
                default:
                    this.Button_OK.Visibility = Visibility.Visible;
                    this.Button_OK.Focus();
                    this.Button_Yes.Visibility = Visibility.Collapsed;
                    this.Button_No.Visibility = Visibility.Collapsed;
                    this.Button_Cancel.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void DisplayImage(MessageBoxImage image)
        {
            // Only the chosen icon is made visible here; the others are not touched.
            // MessageBoxImage aliases share values, so Hand and Stop reach the Error case,
            // Exclamation the Warning case and Asterisk the Information case, while None falls
            // back to the information icon.
            switch (image)
            {
                case MessageBoxImage.Warning:
                    this.IconWarning.Visibility = Visibility.Visible;
                    break;
                case MessageBoxImage.Error:
                    this.IconError.Visibility = Visibility.Visible;
                    break;
                case MessageBoxImage.Information:
                    this.IconInformation.Visibility = Visibility.Visible;
                    break;
                case MessageBoxImage.Question:
                    this.IconQuestion.Visibility = Visibility.Visible;
                    break;
                default:
                    this.IconInformation.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Result is set before Close because closing ends ShowDialog, and the caller reads
            // Result right after it returns.
            this.Result = MessageBoxResult.OK;
            this.Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Cancel;
            this.Close();
        }

        private void Button_Yes_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.Yes;
            this.Close();
        }

        private void Button_No_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.Close();
        }

        private string TryAddKeyboardAccellerator(string input)
        {
            // Any underscore anywhere leaves the text unchanged, so "Save _As" keeps its own
            // access key. Otherwise the first character becomes the key, an empty string turns
            // into "_", and a null input throws on Contains.
            if (input.Contains("_"))
            {
                return input;
            }

            return "_" + input;
        }

        private void TitleBarPanelMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single click starts a drag; the second click of a double click does not call
            // DragMove.
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }
        }

        private void Window_OnContentRendered(object sender, System.EventArgs e)
        {
            this.InvalidateVisual();
        }

        private void Window_SourceInitialized(object sender, System.EventArgs e)
        {
            // Forces another measure pass so LayoutUpdated fires again now that the flag is set;
            // this handler removes itself, so this happens only once.
            this.InvalidateMeasure();
            this.arrangeRequired = true;
            this.SourceInitialized -= this.Window_SourceInitialized;
        }

        private void Window_LayoutUpdated(object sender, System.EventArgs e)
        {
            // Before the flag is set, each layout pass updates the stored delta. After it is set,
            // one shift is applied and the handler detaches.
            if (this.arrangeRequired)
            {
                // After auto adjust the window size make sure new position is centred in window
                if (this.SizeToContent == SizeToContent.WidthAndHeight)
                {
                    this.CalculateDeltaSize();
                }

                // With a width of 300 stored before SourceInitialized and 400 after the resize,
                // deltaWidth becomes 100 and Left moves 50 to the left, which keeps the window's
                // centre in place.
                this.Left -= this.deltaWidth * 0.5;
                this.Top -= this.deltaHeight * 0.5;
                this.LayoutUpdated -= this.Window_LayoutUpdated;
            }
            else
            {
                this.CalculateDeltaSize();
            }
        }

        private void CalculateDeltaSize()
        {
            // Each call replaces the stored value with the current actual size minus the stored
            // value. The first call therefore stores the size itself, and the second stores the
            // change from it.
            this.deltaWidth = this.ActualWidth - this.deltaWidth;
            this.deltaHeight = this.ActualHeight - this.deltaHeight;
        }
    }
}
