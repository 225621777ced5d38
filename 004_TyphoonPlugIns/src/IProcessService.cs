/*
 * Runs an external process asynchronously, yielding an int, and can pass each standard output line
 * to a callback.
 */
using System;
using System.Threading.Tasks;

namespace Typhoon.PlugIns
{
    public interface IProcessService
    {
        Task<int> RunAsync(
            string processFileName,
            string arguments = "",
            string workingDirectory = "",
            Action<string> onStandardOutputLine = null);
    }
}
