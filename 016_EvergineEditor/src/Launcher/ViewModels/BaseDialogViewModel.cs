/*
 * Base for dialog view models: subclasses load their data in InitializeAsync, and calling
 * RequestClose raises CloseRequested so whatever shows the dialog can close it.
 */
using Evergine.Editor.Utils;
using System;
using System.Threading.Tasks;

namespace Evergine.Editor.Launcher.ViewModels
{
    public abstract class BaseDialogViewModel : BindableBase, IDialogViewModel, INavigationViewModel
    {
        public abstract Task InitializeAsync(object parameter = null);

        public virtual bool AllowsClosing { get; protected set; }

        public event EventHandler CloseRequested;

        public void RequestClose()
        {
            this.CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
