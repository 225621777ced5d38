/*
 * Shows the standard open and save file dialogs and returns the chosen path as Ok, or Error when
 * the user cancels. Save turns a bare extension into a filter string and delegates to SaveWith.
 * Both dialogs restore the working directory after closing.
 */
using OperationResult;
using System.Windows.Forms;
using Typhoon.PlugIns;
using static OperationResult.Helpers;

namespace Typhoon.Windows.Services;

public class WindowsFormsFileDialogService : IFileDialogService
{
    public Result<string> Open(string filter)
    {
        using OpenFileDialog dlg = new()
        {
            Filter = filter,
            RestoreDirectory = true
        };

        DialogResult result = dlg.ShowDialog();
        if (result == DialogResult.OK)
        {
            return Ok(dlg.FileName);
        }

        return Error();
    }

    public Result<string> Save(string fileNameExtensionWithoutDot)
    {
        // For "Pdf" this yields "*.pdf", then "PDF Files (*.pdf)|*.pdf": the description is
        // upper-cased and the pattern lower-cased.
        string filter = "*." + fileNameExtensionWithoutDot.ToLowerInvariant();
        filter = $"{fileNameExtensionWithoutDot.ToUpperInvariant()} Files ({filter})|{filter}";

        return SaveWith(filter);
    }

    public Result<string> SaveWith(string filter)
    {
        using SaveFileDialog dlg = new()
        {
            Filter = filter,
            RestoreDirectory = true
        };

        DialogResult result = dlg.ShowDialog();
        if (result == DialogResult.OK)
        {
            return Ok(dlg.FileName);
        }

        return Error();
    }
}
