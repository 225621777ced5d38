/*
 * Holds font import settings, a minimum glyph size and a charset string, and stores them as a
 * Guid, an int and a length-prefixed string.
 */
using System;
using System.IO;
namespace Evergine.Framework.Assets.AssetParts
{
    public class FontInfoPart : AssetPart
    {
        public int MinGlyphSize;
        public string Charset;

        /// <summary>
        /// The defaults of 32 and an empty string keep Write from passing a null Charset to
        /// BinaryWriter, which would throw. Read overwrites both fields.
        /// </summary>
        public FontInfoPart()
        {
            this.MinGlyphSize = 32;
            this.Charset = string.Empty;
        }

        public static FontInfoPart Read(BinaryReader reader)
        {
            var fontInfoPart = new FontInfoPart
            {
                Id = new Guid(reader.ReadBytes(16)),
                MinGlyphSize = reader.ReadInt32(),
                Charset = reader.ReadString(),
            };

            return fontInfoPart;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());
            writer.Write(this.MinGlyphSize);
            writer.Write(this.Charset);
        }
    }
}
