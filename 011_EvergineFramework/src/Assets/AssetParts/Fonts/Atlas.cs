/*
 * Holds font atlas settings and moves them through a BinaryReader or BinaryWriter as a fixed
 * sequence: a string, three numbers, another number and a string. Nothing in the stream marks
 * where fields begin, so Read and Write must keep the same order and types.
 */
using System.IO;

namespace Evergine.Framework.Assets.AssetParts.Fonts
{
    public class Atlas
    {
        public string type { get; set; }

        public int distanceRange { get; set; }

        public float size { get; set; }

        public int width { get; set; }

        public int height { get; set; }

        public string yOrigin { get; set; }

        public static Atlas Read(BinaryReader reader)
        {
            // Reads type, distanceRange, size as a float, width, height and then yOrigin; changing
            // this order changes the format.
            return new Atlas()
            {
                type = reader.ReadString(),
                distanceRange = reader.ReadInt32(),
                size = reader.ReadSingle(),

                width = reader.ReadInt32(),
                height = reader.ReadInt32(),
                yOrigin = reader.ReadString(),
            };
        }

        public void Write(BinaryWriter writer)
        {
            // BinaryWriter rejects null strings, so type and yOrigin must be set before Write.
            writer.Write(this.type);
            writer.Write(this.distanceRange);
            writer.Write(this.size);

            writer.Write(this.width);
            writer.Write(this.height);
            writer.Write(this.yOrigin);
        }
    }      
}
