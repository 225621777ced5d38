/*
 * Imports any stream as an empty FileSource. It lists no extensions, builds the resource without
 * reading the stream, and its data step does nothing.
 */
using System.IO;

namespace Evergine.Framework.Assets.Importers
{
    public class DefaultImporter : AAssetImporter<FileSource>
    {
        public override string[] Extensions
        {
            get
            {
                return new string[0];
            }
        }

        public override void ImportHeader(Stream stream, out FileSource resource)
        {
            resource = new FileSource();
        }

        public override void ImportData(Stream stream, FileSource resource, bool rawAsset)
        {
        }
    }
}
