/*
 * Serializes a font's MSDF atlas description together with the atlas image bytes. Read rebuilds an
 * MSDFSchema from the atlas header, the metrics, a counted glyph list and a counted kerning list.
 * It then reads an int-length-prefixed image. Write emits the same sequence in the same order, so
 * any change to one side must be matched on the other.
 */
using Evergine.Framework.Assets.AssetParts.Fonts;
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class FontDataPart : AssetPart
    {
        public MSDFSchema AtlasData;
        public byte[] AtlasTexture;

        public static FontDataPart Read(BinaryReader reader)
        {
            FontDataPart fontInfoPart = new FontDataPart();
            fontInfoPart.Id = new Guid(reader.ReadBytes(16));

            Atlas atlas = Atlas.Read(reader);
            Metrics metrics = Metrics.Read(reader);

            int glyphCount = reader.ReadInt32();
            Glyph[] glyphs = new Glyph[glyphCount];
            for (int i = 0; i < glyphCount; i++)
            {
                glyphs[i] = Glyph.Read(reader);
            }

            int kerningCount = reader.ReadInt32();
            Kerning[] kernings = new Kerning[kerningCount];
            for (int i = 0; i < kerningCount; i++)
            {
                kernings[i] = Kerning.Read(reader);
            }

            Evergine.Framework.Assets.AssetParts.Fonts.MSDFSchema data = new MSDFSchema()
            {
                atlas = atlas,
                metrics = metrics,
                glyphs = glyphs,
                kerning = kernings
            };

            fontInfoPart.AtlasData = data;

            // ReadBytes returns fewer bytes than imageLength if the stream ends first, so
            // AtlasTexture can be shorter than the length that was stored.
            int imageLength = reader.ReadInt32();
            byte[] image = reader.ReadBytes(imageLength);
            fontInfoPart.AtlasTexture = image;

            return fontInfoPart;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());

            // MSDF Data
            this.AtlasData.atlas.Write(writer);

            this.AtlasData.metrics.Write(writer);

            var glyphArray = this.AtlasData.glyphs;

            // A null glyph or kerning array is written as a count of 0 and reads back as an empty
            // array, not null.
            if (glyphArray == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(glyphArray.Length);
                for (int i = 0; i < glyphArray.Length; i++)
                {
                    glyphArray[i].Write(writer);
                }
            }

            var kerningArray = this.AtlasData.kerning;

            if (kerningArray == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(kerningArray.Length);
                for (int i = 0; i < kerningArray.Length; i++)
                {
                    kerningArray[i].Write(writer);
                }
            }

            // Texture data
            writer.Write(this.AtlasTexture.Length);
            // The length written just before tells Read how many image bytes to take.
            writer.Write(this.AtlasTexture);
        }
    }
}
