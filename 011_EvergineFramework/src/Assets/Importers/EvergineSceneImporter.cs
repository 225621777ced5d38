/*
 * Loads a scene file made of a text id line followed by YAML. ImportHeader builds a header that
 * names only the scene data part, takes the GUID from the id line and stores the YAML start in
 * headerPosition. ImportData, on the same instance, seeks there, deserializes a SceneModel and
 * copies its reference counts, items and managers into a new SceneDataPart.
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
    public class EvergineSceneImporter : AAssetImporter<SceneSource>
    {
        private long headerPosition;

        public override string[] Extensions { get { return new string[] { EvergineAssetFileExtensions.SceneFileExtension }; } }

        public override void ImportHeader(Stream stream, out SceneSource resource)
        {
            resource = new SceneSource();
            resource.Header = new AssetHeader
            {
                PartTypes = { typeof(SceneDataPart).FullName }
            };

            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            {
                string idLine = reader.ReadLine();
                string[] idArray = idLine.Split(':');
                if (idArray.Length == 2)
                {
                    resource.Header.Id = Guid.Parse(idArray[1].Trim());
                }

                // The YAML starts after the id line and its line break, counted in raw bytes
                // from the start of the stream.
                this.headerPosition = FindDataStart(stream);
            }
        }

        /// <summary>
        /// Rescans from byte zero to the first line break and returns the offset just past it. A
        /// \r\n pair counts as one break, and so does a lone \r or \n. For "id: x\r\nYAML" the scan
        /// stops on \r, reads the \n and returns the offset of Y. For "id\rY" the byte after \r is
        /// Y, so the position steps back one to point at Y. With no line break, the end of the
        /// stream is returned. The stream must support seeking.
        /// </summary>
        internal static long FindDataStart(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            int b = stream.ReadByte();
            while (b != -1 && b != '\n' && b != '\r')
            {
                b = stream.ReadByte();
            }

            if (b == '\r')
            {
                int next = stream.ReadByte();
                if (next != -1 && next != '\n')
                {
                    return stream.Position - 1;
                }
            }

            return stream.Position;
        }

        public override void ImportData(Stream stream, SceneSource resource, bool rawAsset = false)
        {
            stream.Seek(this.headerPosition, SeekOrigin.Begin);

            SceneModel sceneData = new SceneModel();
            sceneData = SerializerYaml.GetSerializer<SceneModel>().DeserializeInto(stream, sceneData);
            resource.SceneData = new SceneDataPart();

            foreach (var reference in sceneData.ReferenceCounter)
            {
                resource.SceneData.ReferenceCounter.Add(reference.Key, reference.Value);
            }

            if (sceneData.Items != null)
            {
                resource.SceneData.Items.AddRange(sceneData.Items);
            }

            if(sceneData.Managers != null)
            {
                resource.SceneData.Managers.AddRange(sceneData.Managers);
            }
        }
    }
}
