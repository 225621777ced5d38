/*
 * Static entry points that build a CustomMessageBoxWindow, block on ShowDialog and return the
 * window's Result. The overloads differ in which window constructor they call (with or without a
 * button set and an icon), whether a non-null owner is attached, whether a theme callback runs
 * before display, and whether custom button captions are set through an object initializer. The
 * initializer runs after the constructor, so the labels created by InitializeComponent already
 * exist when their text is set. If the window closes without a button click, Result keeps its
 * default, MessageBoxResult.None.
 */
using System;
using System.Windows;

namespace Evergine.Editor.WPF.Toolkit.Controls.MessageBox
{
    public sealed class CustomMessageBox
    {
        /// <summary>
        /// With only a message, the window gets an empty caption, an OK button, no icon and no
        /// owner.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText);
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption);
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        /// <summary>
        /// A null owner is allowed here and simply leaves Owner unset, so the dialog has no owner
        /// window.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText);
            if (owner != null)
            {
                messageBox.Owner = owner;
            }

            messageBox.ShowDialog();

            return messageBox.Result;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption);
            if (owner != null)
            {
                messageBox.Owner = owner;
            }

            messageBox.ShowDialog();

            return messageBox.Result;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, Action<FrameworkElement> applyTheme)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, button);
            if (owner != null)
            {
                messageBox.Owner = owner;
            }

            // This runs before ShowDialog so the caller can restyle or inspect the window before
            // it appears. applyTheme must not be null.
            applyTheme(messageBox);
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        /// <summary>
        /// Same as the previous overload but with an icon, so the icon container is shown and the
        /// window's layout re-centring handlers are not attached; applyTheme is called without a
        /// null check.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, Action<FrameworkElement> applyTheme)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, button, icon);
            if (owner != null)
            {
                messageBox.Owner = owner;
            }

            applyTheme(messageBox);
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        /// <summary>
        /// Without an owner argument, the dialog is shown with no Owner set.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, button);
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, button, icon);
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        /// <summary>
        /// The OK caption passes through the window's accelerator helper, so "Save" is shown as
        /// "_Save" and gets S as its access key, while text that already holds an underscore is
        /// kept as given.
        /// </summary>
        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK) { OkButtonText = okButtonText };
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OK, icon) { OkButtonText = okButtonText };
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        /// <summary>
        /// Both captions are set after construction; the Yes and No buttons stay collapsed because
        /// the button set is OKCancel.
        /// </summary>
        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OKCancel)
            {
                OkButtonText = okButtonText,
                CancelButtonText = cancelButtonText
            };
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        /// <summary>
        /// Icon overloads use the four-argument window constructor, which shows the icon container
        /// and makes one icon visible, falling back to the information icon for None.
        /// </summary>
        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.OKCancel, icon)
            {
                OkButtonText = okButtonText,
                CancelButtonText = cancelButtonText
            };
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        /// <summary>
        /// Yes gets the initial focus request for this button set, and the result is Yes or No
        /// depending on which button closed the window.
        /// </summary>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo)
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText
            };
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNo, icon)
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText
            };
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        /// <summary>
        /// All three captions get the same underscore handling, so caption arguments must not be
        /// null, since the helper calls Contains on them.
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel)
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText
            };
            messageBox.ShowDialog();

            return messageBox.Result;
        }

        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            var messageBox = new CustomMessageBoxWindow(messageBoxText, caption, MessageBoxButton.YesNoCancel, icon)
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText
            };
            messageBox.ShowDialog();

            return messageBox.Result;
        }
    }
}
