using System;
using System.Buffers;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Evergine.Framework.Assets.AssetParts
{
    /// <summary>
    /// Class FileInfoPart.
    /// </summary>
    public class FileInfoPart : AssetPart
    {
        /// <summary>
        /// FileData may be a pooled array longer than FileDataSize; only the first FileDataSize
        /// bytes are meaningful.
        /// </summary>
        public string FileName;
        public int FileDataSize;
        public byte[] FileData;

        /// <summary>
        /// Gets the file data as text using Encoding.Default.
        /// </summary>
        /// <value>
        /// As text.
        /// </value>
        public string AsText => Encoding.Default.GetString(this.FileData, 0, this.FileDataSize);

        /// <summary>
        /// Initializes a new instance of the <see cref="FileInfoPart"/> class.
        /// </summary>
        public FileInfoPart()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileInfoPart" /> class.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="data">The data.</param>
        public FileInfoPart(string filename, byte[] data)
        {
            this.FileName = filename;
            this.FileDataSize = data.Length;
            this.FileData = data;
        }

        /// <summary>
        /// Reads the asynchronous.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="fileStream">The file stream.</param>
        /// <returns>Task.</returns>
        public static async Task<FileInfoPart> ReadAsync(string name, FileStream fileStream)
        {
            // The data array is rented from the shared pool and belongs to this part until Free
            // returns it.
            FileInfoPart fileInfo = new FileInfoPart
            {
                FileName = name,
                FileDataSize = (int)fileStream.Length,
                FileData = ArrayPool<byte>.Shared.Rent((int)fileStream.Length)
            };

            // The number of bytes returned by ReadAsync is not checked, so a short read leaves the
            // rest of the array unfilled.
            await fileStream.ReadAsync(fileInfo.FileData, 0, fileInfo.FileDataSize).ConfigureAwait(false);

            return fileInfo;
        }

        /// <summary>
        /// Reads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>FileInfoPart.</returns>
        public static FileInfoPart Read(BinaryReader reader)
        {
            FileInfoPart fileInfo = new FileInfoPart();
            fileInfo.Id = new Guid(reader.ReadBytes(16));
            // Layout: 16-byte Guid, length-prefixed name, Int32 size, then the raw bytes.
            fileInfo.FileName = reader.ReadString();
            fileInfo.FileDataSize = reader.ReadInt32();
            fileInfo.FileData = ArrayPool<byte>.Shared.Rent(fileInfo.FileDataSize);

            int offset = 0;
            while (offset < fileInfo.FileDataSize)
            {
                int read = reader.Read(fileInfo.FileData, offset, fileInfo.FileDataSize - offset);
                if (read == 0)
                {
                    break;
                }

                offset += read;
            }

            return fileInfo;
        }

        /// <summary>
        /// Frees this instance.
        /// </summary>
        public void Free()
        {
            // Setting FileData to null makes a second Free a no-op, so the array never goes back
            // to the pool twice.
            if (this.FileData != null)
            {
                ArrayPool<byte>.Shared.Return(this.FileData, clearArray: false);
                this.FileData = null;
            }
        }

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());
            // A null name is written as an empty string so Read always finds a length-prefixed
            // string.
            writer.Write(this.FileName ?? string.Empty);
            writer.Write(this.FileDataSize);
            writer.Write(this.FileData, 0, this.FileDataSize);
        }
    }
}
