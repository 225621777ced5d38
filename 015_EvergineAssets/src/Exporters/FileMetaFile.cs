/*
 * Metafile for plain file assets with the ".wefile" extension. They import no data and are always
 * exported as raw copies by FileExporter.
 */
using Evergine.Assets.Contents;
using Evergine.Common.Attributes;
using Evergine.Framework.Assets;
using System.Diagnostics;

namespace Evergine.Assets.Exporters
{
    public class FileMetaFile : AssetMetaFileWithSource<FileSource, FileProfile, FileExporter>
    {
        /// <summary>
        /// File metafile file extension.
        /// </summary>
        public static readonly string Extension = ".wefile";

        /// <inheritdoc/>
        public override string ExtensionMetafile => Extension;

        /// <inheritdoc/>
        public override bool NeedsToImportData => false;

        /// <summary>
        /// The getter always returns true; the setter ignores its value and only writes a trace
        /// message.
        /// </summary>
        [IgnoreEvergine]
        public override bool ExportAsRaw { get => true; set => Trace.TraceInformation($"This asset {SourceFile?.FullPath} is A File asset and always will be exported as raw."); }

        /// <summary>
        /// Sets the default profile and exporter after the base constructor has run.
        /// </summary>
        public FileMetaFile(FileSource resource) : base(resource, new FileProfile())
        {
            this.DefaultProfile = new FileProfile();
            this.Exporter = new FileExporter();
        }

        public FileMetaFile()
            : this(null)
        {
        }
    }
}
