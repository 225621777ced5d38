/*
 * Identifies one subresource of a texture by its Guid, array slice and mip level, stored as 16 + 4
 * + 4 = 24 bytes.
 */
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class TextureSlice
    {
        public Guid TextureID;
        public uint ArraySlice;

        public uint MipSlice;

        public TextureSlice()
        {
        }

        public TextureSlice(Guid id, uint arraySlice, uint mipSlice)
        {
            this.TextureID = id;
            this.ArraySlice = arraySlice;

            this.MipSlice = mipSlice;
        }

        public static TextureSlice Read(BinaryReader reader)
        {
            // Any exception while reading, such as the stream ending, makes Read return default,
            // which is null for this class; callers must be ready for null, and the stream may
            // already be partly consumed.
            try
            {
                var textureId = new Guid(reader.ReadBytes(16));
                var arraySlice = reader.ReadUInt32();
                var mipSlice = reader.ReadUInt32();

                return new TextureSlice(textureId, arraySlice, mipSlice);
            }
            catch (Exception)
            {
                // NOTE: This catch is done for compatibility, probably we should update the version of the internal
                // Texture slice
                return default;
            }
        }

        public void Write(BinaryWriter writer)
        {
            // Same order as Read: id bytes, then array slice, then mip slice.
            writer.Write(this.TextureID.ToByteArray());
            writer.Write(this.ArraySlice);
            writer.Write(this.MipSlice);
        }
    }
}
