namespace Evergine.Framework.Assets.AssetParts
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Global Header Of a Evergine package Asset (.wpk files).
    /// </summary>
    public class AssetHeader : AssetPart
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetHeader"/> class.
        /// </summary>
        public AssetHeader()
        {
            this.IsCompressed = true;
            this.PartTypes = new List<string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetHeader"/> class.
        /// </summary>
        /// <param name="id">Id of the asset.</param>
        public AssetHeader(Guid id)
          : this()
        {
            this.Id = id;
        }

        /// <summary>
        /// Is compressed.
        /// </summary>
        public bool IsCompressed;

        /// <summary>
        /// Gets PartTypes.
        /// </summary>
        public List<string> PartTypes { get; private set; }

        /// <summary>
        /// Read from a <see cref="BinaryReader"/>.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>The read part.</returns>
        /// <exception cref="System.InvalidOperationException">The file doesn't have a valid Evergine Package header.</exception>
        public static AssetHeader Read(BinaryReader reader)
        {
            // Sync Word - WPK
            if (reader.ReadInt32() != 0x004B5057)
            {
                // Read is the exact inverse of Write. It reads the sync word, a 16-byte id, the
                // compressed flag, the part count, then each part name.
                throw new InvalidOperationException("The file doesn't have a valid Evergine Package header");
            }

            // Guid's byte-array constructor matches the ToByteArray layout used by Write.
            var header = new AssetHeader(new Guid(reader.ReadBytes(16)));
            header.IsCompressed = reader.ReadBoolean();

            int numberOfParts = reader.ReadInt32();

            header.PartTypes = new List<string>();
            for (int i = 0; i < numberOfParts; i++)
            {
                header.PartTypes.Add(reader.ReadString());
            }

            return header;
        }

        /// <inheritdoc/>
        public override void Write(BinaryWriter writer)
        {
            // Sync Word - WPK
            writer.Write((char)0x57);
            writer.Write((char)0x50);
            writer.Write((char)0x4B);
            writer.Write((char)0x00);

            // Id
            writer.Write(this.Id.ToByteArray());

            // Compressed
            writer.Write(this.IsCompressed);

            // Parts
            writer.Write(this.PartTypes.Count);
            foreach (var part in this.PartTypes)
            {
                writer.Write(part);
            }
        }

        /// <summary>
        /// Update the All parts available with new array.
        /// </summary>
        /// <param name="assetParts">A new collection of <see cref="AssetPart"/>.</param>
        public void UpdateParts(List<AssetPart> assetParts)
        {
            // Replaces the list in part order, using each part's full type name.
            this.PartTypes.Clear();
            this.PartTypes.AddRange((from p in assetParts
                                     select p.GetType().FullName).ToList());
        }

        /// <summary>
        /// Gets the number of parts of a specific type.
        /// </summary>
        /// <typeparam name="T">Type of Part.</typeparam>
        /// <returns>Counter.</returns>
        public int GetPartsNumber<T>()
          where T : AssetPart => this.PartTypes.Where(p => p == typeof(T).FullName).Count();
    }
}
