/*
 * Exercises the asset exporters against a throwaway folder under the system temp path. Each test
 * writes meta files into Content, extracts them into a DirectoryMetaFile tree through
 * AssetExporterManager, then exports, renames or deletes, and checks what is left on disk. The
 * constructor creates Content and Output before any test body runs, and Dispose removes the whole
 * root, so each test instance starts from empty folders.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Assets.Contents;
using Evergine.Assets.Exporters;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Xunit;

namespace Evergine.Assets.Tests
{
    public partial class ExportersTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without dashes. It gives each instance its own
        /// root, and xUnit builds a new instance per test, so runs never share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "assets-tests-" + Guid.NewGuid().ToString("N"));
        private readonly ContentDirectory content;
        private readonly ContentDirectory output;

        public ExportersTests()
        {
            Directory.CreateDirectory(Path.Combine(this.root, "Content"));
            Directory.CreateDirectory(Path.Combine(this.root, "Output"));
            this.content = new ContentDirectory(Path.Combine(this.root, "Content"));
            this.output = new ContentDirectory(Path.Combine(this.root, "Output"));
        }

        /// <summary>
        /// Deletes recursively, removing Content, Output and everything the exports wrote under
        /// them.
        /// </summary>
        public void Dispose() => Directory.Delete(this.root, true);

        /// <summary>
        /// Built anew on every read, with the default profile name, exporting into Output from
        /// Content.
        /// </summary>
        private ExportContext Context => new ExportContext(AssetProfile.DefaultName, null, this.output, this.content);


        /// <summary>
        /// Writes a meta file (and the file it describes, when given) into a folder of the
        /// content, as the editor leaves them.
        /// </summary>
        private void AddAsset(string folder, string name, IAssetMetaFile meta, string sourceText = null)
        {
            // CreateDirectory returns the folder even when it already exists. Path.Combine with an
            // empty folder yields the content root itself, so an empty string targets the root.
            var path = Directory.CreateDirectory(Path.Combine(this.content.FullPath, folder)).FullName;
            if (sourceText != null)
            {
                File.WriteAllText(Path.Combine(path, name), sourceText);
            }

            // The meta is written into a fresh ContentDirectory for the asset's own folder, so it
            // lands beside the source file.
            AssetExporterManager.WriteAsset(meta, name, new ContentDirectory(path));
        }

        /// <summary>
        /// Reads a fresh ContentDirectory on the same path, so it sees every file written after the
        /// content field was built.
        /// </summary>
        private DirectoryMetaFile ExtractContent() => AssetExporterManager.ExtractAssets(new ContentDirectory(this.content.FullPath));

        [Fact]
        public async Task ContentFolderExportCopiesFilesKeepingTheirFolders()
        {
            this.AddAsset(string.Empty, "Docs", new DirectoryMetaFile());
            this.AddAsset("Docs", "notes.txt", new FileMetaFile(new FileSource()), "hello");

            var assets = this.ExtractContent();
            var result = await assets.Export(this.Context);

            Assert.True(result.Succeded);
            // The folder is expected before the file it contains in enumeration order.
            Assert.Equal(new[] { "Docs", "notes.txt" }, assets.EnumerateAllAssets().Select(a => a.Name));
            var copy = Path.Combine(this.output.FullPath, "Docs", "notes.txt");
            Assert.Equal("hello", File.ReadAllText(copy));
            // Re-importing the copied file checks that the output alone is enough to read it back
            // as a FileSource.
            Assert.IsType<FileSource>(AssetImportManager.ImportAssetSource(copy, true));
        }

        [Fact]
        public async Task RenamedAssetCanBeDeleted()
        {
            this.AddAsset(string.Empty, "notes.txt", new FileMetaFile(new FileSource()), "hello");
            var item = this.ExtractContent().Assets.Single();

            // SetName reports success with true. The following Delete must then remove the file
            // under its new name along with its meta, leaving no file at the content root.
            Assert.True(item.SetName("readme.txt"));
            await item.Delete();

            Assert.Empty(Directory.GetFiles(this.content.FullPath));
        }

        [Fact]
        public async Task FontExportReadsBackTheAtlasOfItsCharset()
        {
            // The charset text includes quote characters, yet only A, B and C are expected as
            // glyphs, so the quotes act as delimiters.
            var font = new FontMetaFile(new FontSource { FontInfo = new FontInfoPart { Charset = "\"ABC\"", MinGlyphSize = 16 } });
            this.AddAsset(string.Empty, "Sans.ttf", font, "not parsed by the atlas generator");

            var result = await this.ExtractContent().Assets.Single().Export(this.Context);

            // On failure, the export exception text becomes the assertion message.
            Assert.True(result.Succeded, result.Exception?.ToString());
            var exported = (FontSource)AssetImportManager.ImportAssetSource(result.OutputElement.FullPath, true);
            Assert.Equal(new[] { 'A', 'B', 'C' }, exported.FontData.AtlasData.glyphs.Select(g => (char)g.Unicode));
            var atlas = exported.FontData.AtlasData.atlas;
            // The atlas texture holds three bytes per pixel, so a 64 x 32 atlas would be 64 * 32 *
            // 3 = 6144 bytes.
            Assert.Equal(atlas.width * atlas.height * 3, exported.FontData.AtlasTexture.Length);
        }
    }
}
