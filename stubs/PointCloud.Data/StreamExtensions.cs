// Working replacement: a read that fills the whole buffer (netstandard2.0 has no Stream.ReadExactly).
using System.IO;

namespace PointCloud.Data
{
    internal static class StreamExtensions
    {
        public static void ReadFully(this Stream stream, byte[] buffer, int count)
        {
            for (int read = 0, n; read < count; read += n)
            {
                n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException("The file ends before the data it announces.");
                }
            }
        }
    }
}
