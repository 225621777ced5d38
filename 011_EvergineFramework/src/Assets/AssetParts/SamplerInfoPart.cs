/*
 * Serializes a sampler description as its Id plus ten fields in a fixed order: three address
 * modes, border color, comparison function, filter, MaxAnisotropy as a UInt32, then MaxLOD, MinLOD
 * and MipLODBias as floats. Read depends on initializer order to consume these in sequence, and
 * Write must produce them the same way.
 */
using System;
using System.IO;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Assets.AssetParts
{
    public class SamplerInfoPart : AssetPart
    {
        public SamplerStateDescription Description;

        public static SamplerInfoPart Read(BinaryReader reader)
        {
            // One record is 16 + 6×4 + 4 + 3×4 = 56 bytes; MaxLOD comes before MinLOD in both Read
            // and Write.
            return new SamplerInfoPart
            {
                Id = new Guid(reader.ReadBytes(16)),

                Description = new SamplerStateDescription
                {
                    AddressU = (TextureAddressMode)reader.ReadInt32(),
                    AddressV = (TextureAddressMode)reader.ReadInt32(),
                    AddressW = (TextureAddressMode)reader.ReadInt32(),

                    BorderColor = (SamplerBorderColor)reader.ReadInt32(),
                    ComparisonFunc = (ComparisonFunction)reader.ReadInt32(),

                    Filter = (TextureFilter)reader.ReadInt32(),
                    MaxAnisotropy = reader.ReadUInt32(),
                    MaxLOD = reader.ReadSingle(),

                    MinLOD = reader.ReadSingle(),
                    MipLODBias = reader.ReadSingle(),
                },
            };
        }

        public override void Write(BinaryWriter writer)
        {
            // Each write below mirrors one read above, so any change must be made to both.
            writer.Write(this.Id.ToByteArray());

            writer.Write((int)this.Description.AddressU);
            writer.Write((int)this.Description.AddressV);
            writer.Write((int)this.Description.AddressW);

            writer.Write((int)this.Description.BorderColor);
            writer.Write((int)this.Description.ComparisonFunc);

            writer.Write((int)this.Description.Filter);
            writer.Write(this.Description.MaxAnisotropy);
            writer.Write(this.Description.MaxLOD);

            writer.Write(this.Description.MinLOD);
            writer.Write(this.Description.MipLODBias);
        }
    }
}
