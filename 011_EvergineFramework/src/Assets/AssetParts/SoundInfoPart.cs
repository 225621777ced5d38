/*
 * Stores a sound's wave format as the Id, sample rate, channel count and a one-byte encoding.
 */
using Evergine.Common.Audio;
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class SoundInfoPart : AssetPart
    {
        public WaveFormat Format { get; set; }

        public SoundInfoPart()
        {
        }

        public static SoundInfoPart Read(BinaryReader reader)
        {
            var soundInfo = new SoundInfoPart();
            soundInfo.Id = new Guid(reader.ReadBytes(16));

            var sampleRate = reader.ReadInt32();
            var channels = reader.ReadInt32();
            var encoding = (WaveFormatEncodings)reader.ReadByte();
            // Only whether channels equals one reaches WaveFormat, so 2 and 6 both pass false.
            soundInfo.Format = new WaveFormat(channels == 1, sampleRate, encoding);

            return soundInfo;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());

            writer.Write(this.Format.SampleRate);
            writer.Write(this.Format.Channels);
            // The encoding is written as a single byte, matching the ReadByte in Read.
            writer.Write((byte)this.Format.Encoding);
        }
    }
}
