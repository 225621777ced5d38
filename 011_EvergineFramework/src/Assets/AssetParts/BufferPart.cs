/*
 * Keeps a length-prefixed block of raw bytes in unmanaged memory and moves it to and from an asset
 * stream. Read takes a 16-byte Guid and an int size, allocates that many bytes with
 * Marshal.AllocHGlobal, and fills them through a pooled managed array. Write emits the same Guid
 * and size, then streams the unmanaged bytes out in blocks, so the stream layout is Guid, size,
 * payload on both sides.
 */
using System;
using System.Buffers;
using System.IO;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Assets.AssetParts
{
    /// <summary>
    /// Class BufferPart.
    /// </summary>
    public class BufferPart : AssetPart
    {
        public int BufferSize { get; set; }

        public IntPtr DataPtr { get; set; }

        /// <summary>
        /// Reads the part.
        /// </summary>
        /// <param name="reader">BinaryReader.</param>
        /// <returns>BufferPart.</returns>
        public static BufferPart Read(BinaryReader reader)
        {
            var info = new BufferPart()
            {
                Id = new Guid(reader.ReadBytes(16)),
                BufferSize = reader.ReadInt32()
            };

            // Get unmanaged pointer and copy stream data to it
#pragma warning disable CA1416 // Platform compatibility (OSX and Windows)
            info.DataPtr = Marshal.AllocHGlobal(info.BufferSize);
#pragma warning restore CA1416

            // The pool may return an array longer than BufferSize; only the first BufferSize bytes
            // are filled and copied. ReadExactly throws if the stream ends before that many bytes
            // arrive.
            byte[] data = ArrayPool<byte>.Shared.Rent(info.BufferSize);
            reader.BaseStream.ReadExactly(data, 0, info.BufferSize);

#pragma warning disable CA1416
            Marshal.Copy(data, 0, info.DataPtr, info.BufferSize);
#pragma warning restore CA1416
            ArrayPool<byte>.Shared.Return(data, false);

            return info;
        }

        public override unsafe void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());

            writer.Write(this.BufferSize);

            IntPtr ptr = this.DataPtr;
            {
                const int ReadBlockSize = 1024 * 4;
                byte* currentPointer = (byte*)ptr.ToPointer();
                int remainingBlockData = this.BufferSize;

                byte[] readDataBytes = new byte[ReadBlockSize];

                // Copying through a fixed 4096-byte managed buffer avoids a full-size managed
                // copy; for a BufferSize of 10000 the loop copies 4096, 4096, then 1808 bytes.
                while (remainingBlockData > 0)
                {
                    int toRead = Math.Min(ReadBlockSize, remainingBlockData);

                    // Copy memory to managed heap
                    Marshal.Copy((IntPtr)currentPointer, readDataBytes, 0, toRead);

                    writer.Write(readDataBytes, 0, toRead);

                    currentPointer += toRead;
                    remainingBlockData -= toRead;
                }
            }

            this.Free();
        }

        public void Free()
        {
        }
    }
}
