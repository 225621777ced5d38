/*
 * Copies text to the Windows clipboard through WinForms, which needs an STA calling thread.
 */
using System.Windows.Forms;
using Typhoon.Features.ClipBoard;

namespace Typhoon.Windows.Services
{
    public class ClipBoardService : IClipBoardService
    {
        public void CopyTextToClipBoard(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
