// Working replacement: the paged file layout of ASTM E2807 (E57).
using System.IO;
using PointCloud.Data;

namespace E57
{
    /// <summary>
    /// An E57 file is a run of 1024-byte pages, each 1020 bytes of data and the CRC-32C of those
    /// bytes (big-endian). The data of all pages make one logical stream; offsets kept in the file
    /// are physical (they count the checksums).
    /// </summary>
    internal static class E57Pages
    {
        public const int PageSize = 1024;
        public const int DataSize = 1020;

        private static readonly uint[] CrcTable = CreateCrcTable();

        public static long ToLogical(long physical) => (physical / PageSize * DataSize) + (physical % PageSize);

        public static long ToPhysical(long logical) => (logical / DataSize * PageSize) + (logical % DataSize);

        /// <summary>
        /// Writes the checksum of a page's data into its last four bytes.
        /// </summary>
        public static void Seal(byte[] page)
        {
            uint crc = Crc32C(page);
            page[DataSize] = (byte)(crc >> 24);
            page[DataSize + 1] = (byte)(crc >> 16);
            page[DataSize + 2] = (byte)(crc >> 8);
            page[DataSize + 3] = (byte)crc;
        }

        public static bool IsSealed(byte[] page)
            => Crc32C(page) == (uint)(page[DataSize] << 24 | page[DataSize + 1] << 16 | page[DataSize + 2] << 8 | page[DataSize + 3]);

        private static uint Crc32C(byte[] page)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < DataSize; i++)
            {
                crc = CrcTable[(crc ^ page[i]) & 0xFF] ^ (crc >> 8);
            }

            return ~crc;
        }

        private static uint[] CreateCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? (c >> 1) ^ 0x82F63B78u : c >> 1;
                }

                table[i] = c;
            }

            return table;
        }
    }

    /// <summary>
    /// Reads the logical stream of an E57 file, checking each page it loads.
    /// </summary>
    internal sealed class E57PageReader : IDisposable
    {
        private readonly FileStream stream;
        private readonly byte[] page = new byte[E57Pages.PageSize];
        private long pageIndex = -1;

        public E57PageReader(string filePath)
        {
            this.stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public void Read(long logical, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                long index = logical / E57Pages.DataSize;
                int at = (int)(logical % E57Pages.DataSize);
                if (index != this.pageIndex)
                {
                    this.stream.Position = index * E57Pages.PageSize;
                    this.stream.ReadFully(this.page, E57Pages.PageSize);
                    if (!E57Pages.IsSealed(this.page))
                    {
                        throw new InvalidDataException($"E57 page {index} fails its checksum.");
                    }

                    this.pageIndex = index;
                }

                int n = Math.Min(count, E57Pages.DataSize - at);
                Buffer.BlockCopy(this.page, at, buffer, offset, n);
                logical += n;
                offset += n;
                count -= n;
            }
        }

        public void Dispose() => this.stream.Dispose();
    }

    /// <summary>
    /// Appends to the logical stream of a new E57 file page by page, and mends bytes already
    /// written (headers whose values are known only at the end).
    /// </summary>
    internal sealed class E57PageWriter : IDisposable
    {
        private readonly FileStream stream;
        private readonly byte[] page = new byte[E57Pages.PageSize];

        public E57PageWriter(string filePath)
        {
            this.stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
        }

        /// <summary>
        /// The logical length written so far.
        /// </summary>
        public long Position { get; private set; }

        public void Write(byte[] data, int offset, int count)
        {
            while (count > 0)
            {
                int at = (int)(this.Position % E57Pages.DataSize);
                int n = Math.Min(count, E57Pages.DataSize - at);
                Buffer.BlockCopy(data, offset, this.page, at, n);
                this.Position += n;
                offset += n;
                count -= n;
                if (at + n == E57Pages.DataSize)
                {
                    this.WritePage((this.Position - 1) / E57Pages.DataSize, this.page);
                    Array.Clear(this.page, 0, this.page.Length);
                }
            }
        }

        public void Patch(long logical, byte[] data)
        {
            for (int done = 0; done < data.Length;)
            {
                long index = logical / E57Pages.DataSize;
                int at = (int)(logical % E57Pages.DataSize);
                int n = Math.Min(data.Length - done, E57Pages.DataSize - at);
                if (index == this.Position / E57Pages.DataSize)
                {
                    Buffer.BlockCopy(data, done, this.page, at, n);
                }
                else
                {
                    var old = new byte[E57Pages.PageSize];
                    this.stream.Position = index * E57Pages.PageSize;
                    this.stream.ReadFully(old, old.Length);
                    Buffer.BlockCopy(data, done, old, at, n);
                    this.WritePage(index, old);
                }

                logical += n;
                done += n;
            }
        }

        /// <summary>
        /// Writes the last, partly filled page.
        /// </summary>
        public void Dispose()
        {
            if (this.Position % E57Pages.DataSize != 0)
            {
                this.WritePage(this.Position / E57Pages.DataSize, this.page);
            }

            this.stream.Dispose();
        }

        private void WritePage(long index, byte[] data)
        {
            E57Pages.Seal(data);
            this.stream.Position = index * E57Pages.PageSize;
            this.stream.Write(data, 0, E57Pages.PageSize);
        }
    }
}
