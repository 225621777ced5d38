/*
 * Describes a slice of a buffer: a GUID identifying the buffer, an offset and length, flags and an
 * optional stride. Read and Write store only the GUID, offset, length, flags and stride, so
 * BufferIndex and StartPtr must be set by other means after reading.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using System;
using System.IO;

namespace Evergine.Framework.Assets.GltfModel
{
    public class BufferViewModel
    {
        public Guid BufferId;
        public int? Stride;
        [IgnoreEvergine]
        public IntPtr StartPtr;
        public int BufferIndex;
        public int BufferOffset;
        public int BufferLength;
        public BufferFlags Flags;

        public static BufferViewModel Read(BinaryReader reader)
        {
            var bufferView = new BufferViewModel();

            // The GUID takes exactly 16 bytes, matching ToByteArray in Write.
            bufferView.BufferId = new Guid(reader.ReadBytes(16));
            bufferView.BufferOffset = reader.ReadInt32();
            bufferView.BufferLength = reader.ReadInt32();
            bufferView.Flags = (BufferFlags)reader.ReadInt32();

            // A bool flag precedes the stride, so a missing stride round-trips as null rather than
            // 0.
            if (reader.ReadBoolean())
            {
                bufferView.Stride = reader.ReadInt32();
            }
            else
            {
                bufferView.Stride = null;
            }

            return bufferView;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.BufferId.ToByteArray());
            writer.Write(this.BufferOffset);
            writer.Write(this.BufferLength);
            writer.Write((int)this.Flags);
            writer.Write(this.Stride.HasValue);
            if (this.Stride.HasValue)
            {
                writer.Write(this.Stride.Value);
            }
        }
    }
}
