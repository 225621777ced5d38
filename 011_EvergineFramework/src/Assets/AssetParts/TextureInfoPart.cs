/*
 * Serializes a texture's description, sampler id and data format as a fixed binary record of 81
 * bytes: the Id, twelve 4-byte fields, the SamplerID and one format byte.
 */
using Evergine.Common.Graphics;
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class TextureInfoPart : AssetPart
    {
        /// <summary>
        /// Stored as one byte at the end of the record, with values 0, 1 and 2 in declaration
        /// order.
        /// </summary>
        public enum Format
        {
            none,
            bitmap,
            KTX,
        }

        public TextureDescription Description;
        public Guid SamplerID;
        public Format DataFormat;

        public static TextureInfoPart Read(BinaryReader reader)
        {
            TextureInfoPart textureInfo = new TextureInfoPart();
            textureInfo.Description = new TextureDescription();

            textureInfo.Id = new Guid(reader.ReadBytes(16));
            textureInfo.Description.Type = (TextureType)reader.ReadInt32();
            textureInfo.Description.SampleCount = (TextureSampleCount)reader.ReadInt32();
            textureInfo.Description.CpuAccess = (ResourceCpuAccess)reader.ReadInt32();
            textureInfo.Description.Width = reader.ReadUInt32();
            textureInfo.Description.Height = reader.ReadUInt32();
            textureInfo.Description.Depth = reader.ReadUInt32();
            // The stream holds the array size and a second multiplier; their product becomes
            // ArraySize, so 6 and 1 give 6, and 2 and 4 give 8.
            var arraySize = reader.ReadUInt32();
            var msaaArraySize = reader.ReadUInt32();
            textureInfo.Description.ArraySize = arraySize * msaaArraySize;
            textureInfo.Description.MipLevels = reader.ReadUInt32();
            textureInfo.Description.Format = (PixelFormat)reader.ReadInt32();
            textureInfo.Description.Usage = (ResourceUsage)reader.ReadInt32();
            textureInfo.Description.Flags = (TextureFlags)reader.ReadInt32();
            textureInfo.SamplerID = new Guid(reader.ReadBytes(16));

            // The byte is cast without a range check, so values outside the enum pass through
            // unchanged.
            textureInfo.DataFormat = (Format)reader.ReadByte();

            return textureInfo;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());
            writer.Write((int)this.Description.Type);
            writer.Write((int)this.Description.SampleCount);
            writer.Write((int)this.Description.CpuAccess);
            writer.Write(this.Description.Width);
            writer.Write(this.Description.Height);
            writer.Write(this.Description.Depth);
            // The combined ArraySize is written with a multiplier of 1, so the value reads back
            // unchanged: 8 is written as 8 and 1 and read as 8.
            writer.Write(this.Description.ArraySize);
            writer.Write(1u); // MSAA arraysize
            writer.Write(this.Description.MipLevels);
            writer.Write((int)this.Description.Format);
            writer.Write((int)this.Description.Usage);
            writer.Write((int)this.Description.Flags);
            writer.Write(this.SamplerID.ToByteArray());

            writer.Write((byte)this.DataFormat);
        }
    }
}
