/*
 * Closes the application by telling WinForms to end its message loops and close its windows.
 */
using CSharp.OperationResult;
using Evergine.Framework.Services;
using System.Windows.Forms;
using Typhoon.Features.UI;

namespace Typhoon.Windows.Services
{
    public class CloseApplicationService : ICloseApplicationService
    {
        public void Close()
        {
            Application.Exit();
        }
    }
}
