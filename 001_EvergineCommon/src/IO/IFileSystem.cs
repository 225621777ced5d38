using System.IO;

namespace Evergine.Common.IO
{
    /// <summary>
    /// Access to the files of a platform.
    /// </summary>
    public interface IFileSystem
    {
        bool ExistsFile(string path);

        Stream OpenRead(string path);

        Stream OpenWrite(string path);
    }
}
