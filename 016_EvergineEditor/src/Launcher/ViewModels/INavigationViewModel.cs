using System.Threading.Tasks;

namespace Evergine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// A page or dialog the application navigates to; it is initialized with the navigation
    /// parameter each time it is shown.
    /// </summary>
    public interface INavigationViewModel
    {
        Task InitializeAsync(object parameter = null);
    }
}
