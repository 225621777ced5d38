using Evergine.Common.Graphics;
using System;
using System.IO;
using System.Linq;

namespace Evergine.Framework.Assets.AssetParts
{
    /// <summary>
    /// FrameBufferInfoPart
    /// </summary>
    public class FrameBufferInfoPart : AssetPart
    {
        /// <summary>
        /// Slots may be null; Write skips them and leaves them out of the count.
        /// </summary>
        public TextureSlice[] ColorTextures;

        public TextureSlice DepthTexture;

        public static FrameBufferInfoPart Read(BinaryReader reader)
        {
            var info = new FrameBufferInfoPart
            {
                Id = new Guid(reader.ReadBytes(16)),
            };

            // Read assumes every counted color slot and the depth slot are present in the stream.
            int count = reader.ReadInt32();

            info.ColorTextures = new TextureSlice[count];
            for (int i = 0; i < count; i++)
            {
                info.ColorTextures[i] = TextureSlice.Read(reader);
            }

            info.DepthTexture = TextureSlice.Read(reader);

            return info;
        }

        public override void Write(BinaryWriter writer)
        {
            writer.Write(this.Id.ToByteArray());

            // A null slot writes nothing and is left out of the count. A null DepthTexture
            // writes nothing, so Read then consumes bytes belonging to later data.
            writer.Write(this.ColorTextures.Count(t => t != null));
            for (int i = 0; i < this.ColorTextures.Length; i++)
            {
                this.ColorTextures[i]?.Write(writer);
            }

            this.DepthTexture?.Write(writer);
        }
    }
}
