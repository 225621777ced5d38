/*
 * Abstracts user alerts: a plain message, and a two-button prompt whose task yields a bool; both
 * default title to null.
 */
using System.Threading.Tasks;

namespace Typhoon.PlugIns
{
    public interface IAlertService
    {
        void Show(string message, string title = null);

        Task<bool> ShowAcceptCancel(string message, string acceptString, string cancelString, string title = null);
    }
}
