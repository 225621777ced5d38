using System.IO;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// A sampler of a shader resource layout.
    /// </summary>
    public class SamplerInfo : GraphicsResourceInfo
    {
        public SamplerInfo(string name, string slot, string space)
            : base(name, slot, space, ResourceTypes.Sampler)
        {
        }

        public SamplerInfo(string name, int slot, int space)
            : base(name, slot, space, ResourceTypes.Sampler)
        {
        }

        /// <summary>
        /// Reads the layout that Write produces, except for the leading type int.
        /// </summary>
        public static SamplerInfo Read(BinaryReader reader)
        {
            string name = reader.ReadString();
            int slot = reader.ReadInt32();
            int space = reader.ReadInt32();
            return new SamplerInfo(name, slot, space);
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write((int)this.Type);
            writer.Write(this.Name);
            writer.Write(this.Slot);
            writer.Write(this.Space);
        }
    }
}
