/*
 * Describes a read-only structured buffer resource by name, slot, space and the name of its
 * element struct, and stores it in a binary stream. Equality adds the struct name to the base
 * comparison.
 */
using System.IO;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// A read-only structured buffer of a shader resource layout, with the name of its element
    /// struct.
    /// </summary>
    public class StructuredBufferInfo : GraphicsResourceInfo
    {
        public string StructName;

        public StructuredBufferInfo(string name, string structName, string slot, string space)
            : base(name, slot, space, ResourceTypes.StructuredBuffer)
        {
            this.StructName = structName;
        }

        public StructuredBufferInfo(string name, string structName, int slot, int space)
            : base(name, slot, space, ResourceTypes.StructuredBuffer)
        {
            this.StructName = structName;
        }

        public override bool Equals(GraphicsResourceInfo other) =>
            base.Equals(other) && other is StructuredBufferInfo buffer && this.StructName == buffer.StructName;

        /// <summary>
        /// StructName is left out here, so buffers that differ only in struct name share a hash
        /// code.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Reads the layout that Write produces, except for the leading type int.
        /// </summary>
        public static StructuredBufferInfo Read(BinaryReader reader)
        {
            string name = reader.ReadString();
            string structName = reader.ReadString();
            int slot = reader.ReadInt32();
            int space = reader.ReadInt32();
            return new StructuredBufferInfo(name, structName, slot, space);
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write((int)this.Type);
            writer.Write(this.Name);
            // A null struct name is stored as empty, so Read returns an empty string rather than
            // null.
            writer.Write(this.StructName ?? string.Empty);
            writer.Write(this.Slot);
            writer.Write(this.Space);
        }
    }
}
