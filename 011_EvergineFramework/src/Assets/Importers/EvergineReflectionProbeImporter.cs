/*
 * Loads a reflection probe asset: a binary header, the probe info and up to two texture info
 * parts, followed by the texture data. ImportHeader reads the header parts and saves the stream
 * position after them in headerPosition. ImportData later seeks back to that position on the same
 * instance and reads the texture data parts in the same irradiance-then-radiance order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    public class EvergineReflectionProbeImporter : AAssetImporter<ReflectionProbeSource>
    {
        private long headerPosition;

        public override string[] Extensions { get { return new string[] { EvergineAssetFileExtensions.ReflectionProbeFileExtension }; } }

        public override void ImportHeader(Stream stream, out ReflectionProbeSource resource)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new ReflectionProbeSource();
                resource.Header = AssetParts.AssetHeader.Read(reader);
                resource.ReflectionProbeInfo = AssetParts.ReflectionProbeInfoPart.Read(reader);
                // The number of TextureInfoPart entries in the header decides how many texture
                // infos follow. Zero reads none, one reads only the irradiance info, and two or
                // more read irradiance and then radiance.
                int numTextures = resource.Header.PartTypes.Where(p => p == typeof(AssetParts.TextureInfoPart).FullName).Count();
                if (numTextures > 0)
                {
                    resource.IrradianceTextureInfo = AssetParts.TextureInfoPart.Read(reader);
                    if (numTextures > 1)
                    {
                        resource.RadianceTextureInfo = AssetParts.TextureInfoPart.Read(reader);
                    }
                }

                this.headerPosition = reader.BaseStream.Position;
            }
        }

        public override void ImportData(Stream stream, ReflectionProbeSource resource, bool rawAsset = false)
        {
            bool loadIrradianceTexture = resource.IrradianceTextureInfo?.DataFormat != AssetParts.TextureInfoPart.Format.none;
            bool loadRadianceTexture = resource.RadianceTextureInfo?.DataFormat != AssetParts.TextureInfoPart.Format.none;
            // Each flag compares its info's DataFormat with none; when both flags are false, the
            // stream is neither moved nor read.
            if (loadIrradianceTexture || loadRadianceTexture)
            {
                stream.Seek(this.headerPosition, SeekOrigin.Begin);

                using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    if (loadIrradianceTexture)
                    {
                        resource.IrradianceTextureData = AssetParts.TextureDataPart.Read(reader);
                    }

                    if (loadRadianceTexture)
                    {
                        resource.RadianceTextureData = AssetParts.TextureDataPart.Read(reader);
                    }
                }
            }
        }
    }
}
