/*
 * References a sampler by Guid and name, and the name is stored only when the Guid is not
 * Guid.Empty.
 */
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public struct SamplerLink
    {
        public Guid ID;
        public string Name;

        public SamplerLink(Guid id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public static SamplerLink Read(BinaryReader reader)
        {
            var id = new Guid(reader.ReadBytes(16));

            var name = string.Empty;

            // Read must test the same condition as Write; otherwise the bytes of the next record
            // would be taken as a name.
            if (id != Guid.Empty)
            {
                name = reader.ReadString();
            }

            return new SamplerLink(id, name);
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.ID.ToByteArray());

            if (this.ID != Guid.Empty)
            {
                // A null name is written as an empty string and so reads back empty rather than
                // null.
                writer.Write(this.Name ?? string.Empty);
            }
        }
    }
}
