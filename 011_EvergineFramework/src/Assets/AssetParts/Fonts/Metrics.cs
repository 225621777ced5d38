/*
 * Font metrics stored as one Int32 em size followed by five floats, 24 bytes in all. Read and
 * Write share the same field order, so adding a field means changing both together.
 */
using System.IO;

namespace Evergine.Framework.Assets.AssetParts.Fonts
{
    public class Metrics
    {
        public int emSize { get; set; }

        public float lineHeight { get; set; }

        public float ascender { get; set; }

        public float descender { get; set; }

        public float underlineY { get; set; }

        public float underlineThickness { get; set; }

        public static Metrics Read(BinaryReader reader)
        {
            Metrics m = new Metrics();

            // Order: em size, line height, ascender, descender, underline position, then underline
            // thickness.
            m.emSize = reader.ReadInt32();
            m.lineHeight = reader.ReadSingle();
            m.ascender = reader.ReadSingle();
            m.descender = reader.ReadSingle();
            m.underlineY = reader.ReadSingle();
            m.underlineThickness = reader.ReadSingle();

            return m;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.emSize);
            writer.Write(this.lineHeight);
            writer.Write(this.ascender);
            writer.Write(this.descender);
            writer.Write(this.underlineY);
            writer.Write(this.underlineThickness);
        }
    }
}
