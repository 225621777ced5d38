/*
 * Exports a font by running the external msdf-atlas-gen tool and packing its output into asset
 * parts. GenerateAssetParts validates the profile charset, writes it to a text file in the
 * intermediate font cache, and calls GenerateMSDFAtlasAndData to have the tool write a binary
 * atlas and a JSON layout next to it. ReadMSDFData then loads both files into a FontDataPart,
 * which is returned after a FontInfoPart holding the profile settings. The three temporary files
 * share one base path and are deleted in every case, whether export succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetParts.Fonts;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Newtonsoft.Json;
using static Evergine.Framework.Assets.AssetParts.FontInfoPart;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Font exporter using MSDF approach (msdf-atlas-gen).
    /// </summary>
    public class FontExporter : AssetExporter<FontMetaFile, FontProfile>
    {
        /// <summary>
        /// Internal font cache directory in intermediate directory.
        /// </summary>
        public const string FontCache = "Cache/Fonts";

        /// <summary>
        /// Resolves to the platform's font asset extension; FontMetaFile's ".weft" is a separate
        /// value.
        /// </summary>
        public override string Extension { get; } = EvergineAssetFileExtensions.FontFileExtension;

        /// <summary>
        /// All work runs on a pool thread through Task.Run. Any exception is caught inside, so
        /// callers never see it; they get null instead of a part list.
        /// </summary>
        protected override async Task<List<AssetPart>> GenerateAssetParts(FontMetaFile metafile, FontProfile profile, ExportContext exportContext)
        {
            List<AssetPart> resultParts = null;

            await Task.Run(() =>
            {
                // Asset input properties
                string sourceFullPath = metafile.SourceFile.FullPath;
                // Used as the tool's working directory, so any relative paths the tool resolves
                // are taken from the font's own folder.
                string fontDirectory = Path.GetDirectoryName(sourceFullPath);
                string fontFilename = Path.GetFileNameWithoutExtension(sourceFullPath);
                string profileMSDFCharset = profile.Charset;
                int profileMinGlyphSize = profile.MinGlyphSize;

                ////// Temporal data
                string fontCache = Path.Combine(AssetImportManager.IntermediateDirectory, FontExporter.FontCache);
                // The temporary files are named after the font file without its extension; for
                // "Arial.ttf" they become Arial.bin, Arial.json and Arial.txt under the cache
                // folder in the intermediate directory.
                string temporalResource = Path.Combine(fontCache, fontFilename);
                string temporalTextureAtlas = $"{temporalResource}.bin";
                string temporalJson = $"{temporalResource}.json";
                string temporalCharset = $"{temporalResource}.txt";

                try
                {
                    // Generate temporal file that will sent to msdf-atlas-gen
                    if (!Directory.Exists(fontCache))
                    {
                        Directory.CreateDirectory(fontCache);
                    }

                    // Throws InvalidMsdfCharsetDefinitionException for a malformed expression; the
                    // catch below turns that into a null result, and no tool is started.
                    MsdfCharsetExpressionValidator.ThrowIfNotValid(profileMSDFCharset);

                    // An empty or null profile charset falls back to FontProfile.DefaultCharset, the
                    // space-to-tilde range.
                    File.WriteAllText(temporalCharset, string.IsNullOrEmpty(profileMSDFCharset) ? FontProfile.DefaultCharset : profileMSDFCharset, Encoding.UTF8);

                    ////// Generate data    
                    this.GenerateMSDFAtlasAndData(sourceFullPath, fontDirectory, temporalTextureAtlas, temporalJson, temporalCharset, profileMinGlyphSize);

                    ////// Load processed data
                    // Font info
                    var fontInfoPart = new FontInfoPart
                    {
                        Charset = profile.Charset,
                        MinGlyphSize = profile.MinGlyphSize,
                    };

                    // Font data
                    var fontDataPart = this.ReadMSDFData(temporalTextureAtlas, temporalJson);

                    // The info part keeps profile.Charset exactly as given, not the fallback
                    // written to the charset file.
                    resultParts = new List<AssetPart> { fontInfoPart, fontDataPart };
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged, not the message; resultParts stays null, so
                    // the method returns null.
                    Trace.TraceError(ex.StackTrace);
                }
                finally
                {
                    // File.Delete does not throw when a file is absent, so cleanup also works when
                    // a failure happened before the tool wrote its outputs.
                    File.Delete(temporalTextureAtlas);
                    File.Delete(temporalJson);
                    File.Delete(temporalCharset);
                }
            });

            return resultParts;
        }

        /// <summary>
        /// Blocks until the tool exits and throws InvalidOperationException on a nonzero exit code.
        /// That exception reaches GenerateAssetParts' catch block.
        /// </summary>
        private void GenerateMSDFAtlasAndData(string fontPath, string fontDirectory, string binFile, string jsonFile, string charsetFile, int glyphSize)
        {
            // The tool is expected under Libraries/Windows next to this exporter's assembly.
            var tool = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), "Libraries", "Windows", "msdf-atlas-gen");

            // Every path is quoted so paths containing spaces arrive as single arguments; "-format
            // bin" makes the atlas raw bytes, which ReadMSDFData reads unparsed.
            var args = $"-font \"{fontPath}\" " +
                        "-type msdf -format bin " +
                        $"-minsize {glyphSize} " +
                        $"-charset \"{charsetFile}\" " +
                        $"-imageout \"{binFile}\" " +
                        $"-json \"{jsonFile}\"";

            // Redirecting stdout and stderr requires UseShellExecute to be false; the tool's
            // output is forwarded to Trace below instead of a console window.
            using var cmdProcess = Process.Start(new ProcessStartInfo(tool, args)
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = fontDirectory,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8
            });

            cmdProcess.EnableRaisingEvents = true;
            cmdProcess.BeginErrorReadLine();
            cmdProcess.BeginOutputReadLine();

            // A null Data value marks the end of the stream; the empty check skips it along with
            // blank lines.
            cmdProcess.OutputDataReceived += (object sender, DataReceivedEventArgs ev) =>
            {
                var data = ev.Data;
                if (!string.IsNullOrEmpty(data))
                {
                    Trace.TraceInformation($"[MSDFAtlasGen OUTPUT]: {data}");
                }
            };

            cmdProcess.ErrorDataReceived += (object sender, DataReceivedEventArgs ev) =>
            {
                var data = ev.Data;
                if (!string.IsNullOrWhiteSpace(data))
                {
                    Trace.TraceError($"[MSDFAtlasGen ERROR]: {data}");
                }
            };

            // The parameterless WaitForExit also waits for the redirected asynchronous streams to
            // finish, so the exit code is read only after the output has been handled.
            cmdProcess.WaitForExit();
            cmdProcess.CancelErrorRead();
            cmdProcess.CancelOutputRead();

            var exitCode = cmdProcess.ExitCode;
            if (exitCode != 0)
            {
                throw new InvalidOperationException($"Create MSDF font data failed: {fontPath} ExitCode: {exitCode}");
            }
        }

        /// <summary>
        /// The atlas bytes are stored as read, and the JSON is deserialized with Newtonsoft into
        /// MSDFSchema; a missing file throws, which the caller's catch handles.
        /// </summary>
        private FontDataPart ReadMSDFData(string temporalTextureAtlas, string temporalJson)
        {
            // Texture
            byte[] textureData = File.ReadAllBytes(temporalTextureAtlas);

            // Atlas Data
            var schemaAtlas = File.ReadAllText(temporalJson);
            var msdfSchema = JsonConvert.DeserializeObject<MSDFSchema>(schemaAtlas);

            return new FontDataPart
            {
                AtlasTexture = textureData,
                AtlasData = msdfSchema
            };
        }
    }
}
