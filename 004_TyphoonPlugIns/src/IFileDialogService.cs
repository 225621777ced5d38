/*
 * Wraps open and save file dialogs, each returning the chosen path as a Result<string>.
 */
using OperationResult;

namespace Typhoon.PlugIns
{
    public interface IFileDialogService
    {
        Result<string> Open(string filter);

        Result<string> Save(string fileNameExtensionWithoutDot);

        Result<string> SaveWith(string filter);
    }
}
