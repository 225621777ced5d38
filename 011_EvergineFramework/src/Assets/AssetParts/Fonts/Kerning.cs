/*
 * A kerning entry for a pair of code points, stored as two Int32 values followed by a float
 * advance, 12 bytes per record. Read and Write must keep this order.
 */
using System.IO;

namespace Evergine.Framework.Assets.AssetParts.Fonts
{
    public class Kerning
    {
        public int unicode1 { get; set; }

        public int unicode2 { get; set; }

        public float advance { get; set; }

        public static Kerning Read(BinaryReader reader)
        {
            Kerning k = new Kerning();

            k.unicode1 = reader.ReadInt32();
            k.unicode2 = reader.ReadInt32();
            k.advance = reader.ReadSingle();

            return k;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.unicode1);
            writer.Write(this.unicode2);
            writer.Write(this.advance);
        }
    }
}
