/*
 * Holds raw sound bytes in an array rented from the shared ArrayPool; DataLength gives the number
 * of valid bytes, because a rented array can be longer. The data comes from a stream or from a
 * binary record (Id, length, bytes), Write emits only the first DataLength bytes, and Free returns
 * the array to the pool.
 */
using System;
using System.Buffers;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class SoundDataPart : AssetPart
    {
        public byte[] Data;
        public int DataLength;

        // Required for Serialization
        public SoundDataPart()
        {
        }

        public SoundDataPart(Stream stream, int size)
        {
            this.DataLength = size;
            this.Data = ArrayPool<byte>.Shared.Rent(size);

            // ReadExactly throws EndOfStreamException if the stream ends before size bytes arrive.
            stream.ReadExactly(this.Data, 0, this.DataLength);
        }

        public static SoundDataPart Read(BinaryReader reader)
        {
            var soundDataPart = new SoundDataPart();
            soundDataPart.Id = new Guid(reader.ReadBytes(16));
            soundDataPart.DataLength = reader.ReadInt32();
            soundDataPart.Data = ArrayPool<byte>.Shared.Rent(soundDataPart.DataLength);
            int offset = 0;
            // Read may return fewer bytes than requested, so this loops until the block is full; a
            // return of zero means the stream ended.
            while (offset < soundDataPart.DataLength)
            {
                int read = reader.Read(soundDataPart.Data, offset, soundDataPart.DataLength - offset);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }

                offset += read;
            }

            return soundDataPart;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());
            writer.Write(this.DataLength);
            writer.Write(this.Data, 0, this.DataLength);
        }

        /// <summary>
        /// After Free, Data is null, so a second call does nothing; Write must not be called after
        /// Free.
        /// </summary>
        public void Free()
        {
            if (this.Data != null)
            {
                ArrayPool<byte>.Shared.Return(this.Data);
                this.Data = null;
            }
        }
    }
}
