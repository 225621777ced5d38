/*
 * Maps file extensions to asset importers and turns files or streams into asset sources. The
 * static constructor builds the importer registry once. It takes the named importer types from the
 * executing assembly and, when it loads, from the Evergine.Assets assembly, then indexes each
 * importer under every lower-cased extension it declares. ImportAssetSource picks an importer by
 * the path's extension, makes the data seekable, runs the import and additional-asset generation,
 * and falls back to the default importer as a raw asset if either step throws. ApplySettings
 * pushes project parameters to every registered importer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Evergine.Common;
using Evergine.Common.Graphics;
using Evergine.Common.Helpers;
using Evergine.Common.IO;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Framework.Assets
{
    public class AssetImportManager
    {
        /// <summary>
        /// Every importer registered at startup, in discovery order; ApplySettings walks this list
        /// rather than the dictionary.
        /// </summary>
        public static List<IAssetImporter> Importers;
        /// <summary>
        /// Keys are the importers' extensions lower-cased as declared. FindImporter looks up
        /// Path.GetExtension results, which include the leading dot, so a key matches only if the
        /// importer lists its extension with the dot.
        /// </summary>
        public static Dictionary<string, IAssetImporter> ImporterDictionary;
        public static Dictionary<Type, string> ExportExtensionDictionary;
        /// <summary>
        /// Fallback importer returned for unregistered extensions and used again when an import
        /// throws.
        /// </summary>
        private static DefaultImporter defaultImporter;
        public static DefaultImporter DefaultImporter
        {
            get { return defaultImporter; }
        }

        public static string IntermediateDirectory;
        public static string OutputFolder;

        static AssetImportManager()
        {
            defaultImporter = new DefaultImporter();
            // Defaults to the system temporary folder until a caller assigns another path.
            IntermediateDirectory = Path.GetTempPath();
            OutputFolder = string.Empty;

            // Initialize importers 
            Importers = new List<IAssetImporter>();
            ImporterDictionary = new Dictionary<string, IAssetImporter>();
            ExportExtensionDictionary = new Dictionary<Type, string>();

            // Find our importers
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Only the importer types named here are requested from the executing assembly, with
            // an empty (Type, object) array as the extra argument.
            var nativeAssets = TypeExtensions.GetAllInstances<IAssetImporter>(
                assembly,
                new (Type, object)[0],
                "Evergine.Framework.Assets.Importers.DefaultImporter",
                "Evergine.Framework.Assets.Importers.SceneImporter",
                "Evergine.Framework.Assets.Importers.PrefabImporter",
                "Evergine.Framework.Assets.Importers.EvergineEffectImporter",
                "Evergine.Framework.Assets.Importers.EvergineFrameBufferImporter",
                "Evergine.Framework.Assets.Importers.EvergineMaterialImporter",
                "Evergine.Framework.Assets.Importers.EvergineModelImporter",
                "Evergine.Framework.Assets.Importers.EverginePostProcessingGraphImporter",
                "Evergine.Framework.Assets.Importers.EvergineRenderLayerImporter",
                "Evergine.Framework.Assets.Importers.EvergineSamplerImporter",
                "Evergine.Framework.Assets.Importers.EvergineSceneImporter",
                "Evergine.Framework.Assets.Importers.EvergineSoundImporter",
                "Evergine.Framework.Assets.Importers.EvergineTextureImporter",
                "Evergine.Framework.Assets.Importers.EvergineReflectionProbeImporter",
                "Evergine.Framework.Assets.Importers.EverginePrefabImporter",
                "Evergine.Framework.Assets.Importers.EvergineFontImporter",
                "Evergine.Framework.Assets.Importers.EvergineParticleSystemImporter");
            
            Assembly evergineAssets = null;

            // A missing Evergine.Assets assembly is not fatal: the failure is traced and only the
            // framework importers are registered.
            try
            {
                // Assembly.GetCallingAssembly() is unavailable on .Net Standard, so need to specify the name.
                evergineAssets = Assembly.Load("Evergine.Assets");
            }
            catch
            {
                Trace.TraceInformation("The assembly Evergine.Assets can not be loaded to find IAssetImporter types.");
            }

            if (evergineAssets != null)
            {
                var advancedAssets = TypeExtensions.GetAllInstances<IAssetImporter>(
                    evergineAssets,
                    new (Type, object)[0],
                    "Evergine.Assets.Importers.Audio.Mp3Importer",
                    "Evergine.Assets.Importers.Audio.OGGImporter",
                    "Evergine.Assets.Importers.Audio.WavImporter",
                    "Evergine.Assets.Importers.DDSImporter",
                    "Evergine.Assets.Importers.FBXImporter",
                    "Evergine.Assets.Importers.GLTFImporter",
                    "Evergine.Assets.Importers.HDRImporter",
                    "Evergine.Assets.Importers.SkiaSharpImporter",
                    "Evergine.Assets.Importers.TGAImporter",
                    "Evergine.Assets.Importers.KTXImporter",
                    "Evergine.Assets.Importers.TexDmpImporter",
                    "Evergine.Assets.Importers.Font.FontImporter");

                // Union yields the framework importers first and drops repeats by default
                // equality, so an advanced importer claiming the same extension is indexed later
                // and takes over that dictionary entry.
                nativeAssets = nativeAssets.Union(advancedAssets);
            }

            foreach (var importer in nativeAssets)
            {
                Importers.Add(importer);

                foreach (string ext in importer.Extensions)
                {
                    // The indexer is used instead of Add, so a duplicate extension replaces the
                    // earlier importer instead of throwing.
                    ImporterDictionary[ext.ToLower()] = importer;
                }
            }
        }

        /// <summary>
        /// Opens the file read-only and names the AssetStream after path, so the path's extension
        /// selects the importer; the using block closes the file once the import returns or throws.
        /// </summary>
        public static IAssetSource ImportAssetSource(string path, bool importData = false)
        {
            using (FileStream fileStream = File.OpenRead(path))
            {
                AssetStream assetStream = new AssetStream(path, fileStream);
                return AssetImportManager.ImportAssetSource(assetStream, importData);
            }
        }

        /// <summary>
        /// importData and rawAsset are handed unchanged to the chosen importer; only the failure
        /// fallback forces rawAsset to true.
        /// </summary>
        public static IAssetSource ImportAssetSource(AssetStream assetStream, bool importData = false, bool rawAsset = false)
        {
            // Never null: an unknown extension yields the default importer.
            IAssetImporter importer = AssetImportManager.FindImporter(assetStream.Path);

            // CAUTION: We must guarantee that the stream is seekable. The assets streams that come from the assetsloader
            // come from a ZipArchive. ZipArchive streams are not seekable (MSDN). 
            Stream stream = assetStream;
            // Importers need to seek, so a non-seekable stream has its remaining content copied
            // into a MemoryStream, holding the whole asset in memory.
            if (!assetStream.CanSeek)
            {
                // If the original input stream is not seekable, we create a new MemoryStream that is.
                MemoryStream notSeekableMemoryStream = new MemoryStream();
                assetStream.CopyTo(notSeekableMemoryStream);
                stream = notSeekableMemoryStream;
            }

            try
            {
                // The same stream feeds both ImportSource and GenerateAdditionalAssets, in that
                // order.
                IAssetSource assetSource = importer.ImportSource(stream, importData, rawAsset);

                // Generate additional assets (i.e. generate CookedTexture info from the original Texture instance)
                importer.GenerateAdditionalAssets(stream, assetSource);

                return assetSource;
            }
            catch (Exception ex)
            {
                // An exception from either import step lands here; the error is traced and the
                // same stream is handed to the default importer with rawAsset set to true.
                Trace.TraceError($"The asset \"{assetStream.Path}\" could not be imported using {ReflectionHelper.GetTypeName(importer)}. Attempting to import it as a simple file now. {ex}");
                return AssetImportManager.DefaultImporter.ImportSource(stream, importData, true);
            }
            finally
            {
                // This also runs after the fallback, so a returned source cannot read this stream
                // later. When a memory copy was made, only the copy is disposed here, not the
                // caller's AssetStream.
                stream.Dispose();
            }
        }
  
        /// <summary>
        /// Finds the importer.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public static IAssetImporter FindImporter(string fileName)
        {
            // Lower-casing matches the lower-cased keys, so "Tex.PNG" and "tex.png" pick the same
            // importer. A null fileName makes Path.GetExtension return null, and ToLower then
            // throws.
            string extension = Path.GetExtension(fileName).ToLower();

            IAssetImporter assetImporter;

            if (ImporterDictionary.TryGetValue(extension, out assetImporter))
            {
                return assetImporter;
            }
            else
            {
                return AssetImportManager.defaultImporter;
            }
        }

        /// <summary>
        /// A null projectSettings is ignored; otherwise every importer receives the same parameters
        /// in registration order.
        /// </summary>
        public static void ApplySettings(ProjectParameters projectSettings)
        {
            if (projectSettings != null)
            {
                foreach (IAssetImporter importer in Importers)
                {
                    importer.ApplySettings(projectSettings);
                }
            }
        }     
    }
}
