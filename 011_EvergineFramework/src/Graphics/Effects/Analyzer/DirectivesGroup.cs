/*
 * Describes a named group of directive names under a GUID. Write and Read use the same field
 * order: 16 GUID bytes, the length-prefixed name, an Int32 count, then each directive string.
 */
using System;
using System.IO;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public struct DirectivesGroup
    {
        public Guid ID;
        public string Name;
        public string[] Directives;

        /// <summary>
        /// Each call creates a new GUID, so two groups built from the same name and directives get
        /// different IDs.
        /// </summary>
        public DirectivesGroup(string groupName, string[] directives)
            : this(Guid.NewGuid(), groupName, directives)
        {
        }

        public DirectivesGroup(
            Guid id,
            string groupName,
            string[] directives)
        {
            this.ID = id;
            this.Name = groupName;
            this.Directives = directives;
        }

        /// <summary>
        /// Reads the specified reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>A directives group.</returns>
        public static DirectivesGroup Read(BinaryReader reader)
        {
            var id = new Guid(reader.ReadBytes(16));
            var name = reader.ReadString();

            // A negative count makes the array allocation throw, and a count larger than the
            // stream holds makes ReadString fail before the loop ends.
            int directivesNumber = reader.ReadInt32();
            var directives = new string[directivesNumber];
            for (int i = 0; i < directivesNumber; i++)
            {
                directives[i] = reader.ReadString();
            }

            return new DirectivesGroup(id, name, directives);
        }

        /// <summary>
        /// Writes the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            // ToByteArray yields the 16 bytes that Read passes to the Guid constructor, so the ID
            // survives the round trip.
            writer.Write(this.ID.ToByteArray());
            writer.Write(this.Name);

            // Both Directives and Name must be non-null: Length is read here, and BinaryWriter
            // rejects a null string.
            writer.Write(this.Directives.Length);
            for (int i = 0; i < this.Directives.Length; i++)
            {
                writer.Write(this.Directives[i]);
            }
        }
    }
}
