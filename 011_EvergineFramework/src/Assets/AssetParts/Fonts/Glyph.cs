/*
 * Reads and writes one glyph record: the code point and advance come first, then two optional
 * bounds blocks, each after a boolean flag that says whether it is present. A missing block is
 * null after Read and is written as a single false flag, so Read and Write stay symmetric. Inside
 * each block the edges run left, bottom, right, top.
 */
using System.IO;

namespace Evergine.Framework.Assets.AssetParts.Fonts
{
    public class Glyph
    {
        public int Unicode { get; set; }

        public float Advance { get; set; }

        public Planebounds PlaneBounds { get; set; }

        public Atlasbounds AtlasBounds { get; set; }

        public static Glyph Read(BinaryReader reader)
        {
            Glyph g = new Glyph();

            g.Unicode = reader.ReadInt32();
            g.Advance = reader.ReadSingle();

            // The flag comes before the block; when it is false PlaneBounds stays null and no
            // floats are consumed.
            var hasPlane = reader.ReadBoolean();
            if (hasPlane)
            {
                g.PlaneBounds = new Planebounds()
                {
                    left = reader.ReadSingle(),
                    bottom = reader.ReadSingle(),
                    right = reader.ReadSingle(),
                    top = reader.ReadSingle()
                };
            }

            // Checked separately from the plane flag, so either block can be present without the
            // other.
            var hasAtlas = reader.ReadBoolean();
            if (hasAtlas)
            {
                g.AtlasBounds = new Atlasbounds()
                {
                    left = reader.ReadSingle(),
                    bottom = reader.ReadSingle(),
                    right = reader.ReadSingle(),
                    top = reader.ReadSingle()
                };
            }
            
            return g;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.Unicode);
            writer.Write(this.Advance);

            // Example: a glyph with plane bounds and no atlas bounds takes 4 + 4 + 1 + 16 + 1 = 26
            // bytes.
            var hasPlane = this.PlaneBounds != null;
            writer.Write(hasPlane);
            if (hasPlane)
            {
                writer.Write(this.PlaneBounds.left);
                writer.Write(this.PlaneBounds.bottom);
                writer.Write(this.PlaneBounds.right);
                writer.Write(this.PlaneBounds.top);
            }

            var hasAtlas = this.AtlasBounds != null;
            writer.Write(hasAtlas);
            if (hasAtlas)
            {
                writer.Write(this.AtlasBounds.left);
                writer.Write(this.AtlasBounds.bottom);
                writer.Write(this.AtlasBounds.right);
                writer.Write(this.AtlasBounds.top);
            }
        }
    }
}
