/*
 * References a texture by Guid and name and always writes both; unlike SamplerLink, the name is
 * present even when the id is Guid.Empty.
 */
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public struct TextureLink
    {
        public Guid ID;
        public string Name;

        public TextureLink(Guid id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        public static TextureLink Read(BinaryReader reader)
        {
            var id = new Guid(reader.ReadBytes(16));

            // The empty value is replaced at once, so the name always comes from the stream.
            var name = string.Empty;
            name = reader.ReadString();

            return new TextureLink(id, name);
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(this.ID.ToByteArray());
            // A null name is written as an empty string and reads back as empty.
            writer.Write(this.Name ?? string.Empty);
        }
    }
}
