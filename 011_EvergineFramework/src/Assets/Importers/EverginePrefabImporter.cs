/*
 * Loads a prefab file made of a text id line followed by binary prefab data. ImportHeader fills
 * the header and stores the data start in headerPosition. ImportData, called afterwards on the
 * same instance, seeks to that position before reading the PrefabDataPart.
 */
using Evergine.Common.Serialization;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.AssetSources.Entities;
using System;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    public class EverginePrefabImporter : AAssetImporter<PrefabSource>
    {
        private long headerPosition;

        public override string[] Extensions { get { return new string[] { EvergineAssetFileExtensions.PrefabFileExtension }; } }

        public override void ImportHeader(Stream stream, out PrefabSource resource)
        {
            resource = new PrefabSource();
            resource.Header = new AssetHeader
            {
                PartTypes = { typeof(PrefabDataPart).FullName }
            };

            // This reader buffers ahead, so its position cannot mark where the line ended; it
            // leaves the stream open for the byte scan below.
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                string idLine = reader.ReadLine();
                string[] idArray = idLine.Split(':');
                // Only a line that ':' splits into exactly two pieces sets Id; Guid.Parse throws
                // if the trimmed second piece is not a GUID.
                if (idArray.Length == 2)
                {
                    resource.Header.Id = Guid.Parse(idArray[1].Trim());
                }

                // Data starts after the id line and its line break, counted in raw bytes from
                // the start of the stream.
                this.headerPosition = EvergineSceneImporter.FindDataStart(stream);
            }
        }

        public override void ImportData(Stream stream, PrefabSource resource, bool rawAsset = false)
        {
            stream.Seek(this.headerPosition, SeekOrigin.Begin);

            using (var reader = new BinaryReader(stream))
            {
                resource.PrefabData = PrefabDataPart.Read(reader);
            }
        }
    }
}
