using System;

namespace Evergine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// A view model shown in a modal dialog: whether the user may close it, and a request to close
    /// it from the view model.
    /// </summary>
    public interface IDialogViewModel : INavigationViewModel
    {
        bool AllowsClosing { get; }

        event EventHandler CloseRequested;
    }
}
