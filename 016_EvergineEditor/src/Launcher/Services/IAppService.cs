namespace Evergine.Editor.Launcher.Services
{
    using System;
    using System.Threading.Tasks;
    using Evergine.Editor.Launcher.ViewModels;

    /// <summary>
    /// What the view models and services ask of the running application (App implements it):
    /// dialogs, navigation, theme, clipboard, shell and shutdown.
    /// </summary>
    public interface IAppService
    {
        /// <summary>
        /// Raised when the application exits.
        /// </summary>
        event EventHandler OnClose;

        /// <summary>
        /// Shuts the application down.
        /// </summary>
        void Close();

        /// <summary>
        /// Shows a message with an OK button.
        /// </summary>
        void ShowDialog(string title, string message);

        /// <summary>
        /// Closes every open dialog window.
        /// </summary>
        void CloseBaseDialogs();

        /// <summary>
        /// Asks a yes/no question; true for yes.
        /// </summary>
        bool ShowDialogYesNo(string title, string message);

        /// <summary>
        /// Asks for confirmation; true for OK.
        /// </summary>
        bool ShowDialogOkCancel(string title, string message);

        /// <summary>
        /// Lets the user pick a folder; null when cancelled.
        /// </summary>
        string SelectFolderDialog(Guid? dialogIdentifier = default);

        /// <summary>
        /// Puts the path as text in the clipboard.
        /// </summary>
        void SetFileInClipboard(string path);

        /// <summary>
        /// Shows a page in the main window, or a dialog view model in a modal dialog.
        /// </summary>
        Task NavigateToAsync<T>(T viewModel = null, object parameter = null)
            where T : class, INavigationViewModel;

        /// <summary>
        /// The folder the folder picker with this identifier would start in.
        /// </summary>
        string GetLastOrDefaultProjectDirectory(Guid? dialogIdentifier = default);

        /// <summary>
        /// Applies the configured theme to the whole application.
        /// </summary>
        void ApplyTheme();

        /// <summary>
        /// Applies the configured theme to an element, or to the application when it is not one.
        /// </summary>
        void ApplyTheme(object element);

        /// <summary>
        /// Opens a link or file with its default handler.
        /// </summary>
        void OpenUri(string uri);
    }
}
