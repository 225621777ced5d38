/*
 * Builds the asset parts for an effect: an info part, then the effect's source files, then, when
 * compilation is enabled, one byte-code file per pass, directive combination and shader stage.
 * GenerateAssetParts reads the sources first and hands the text of the first source file to
 * ExportCompiledShaders. That method parses it with ShaderAnalyzer, builds the list of directive
 * combinations, and calls PrecompileCombination and Precompile for each pass. Every generated file
 * is appended to one shared list, and each compiled combination records the position its stage
 * file takes in that list, so the order of appends defines the layout.
 */
using Evergine.Assets.Contents;
using Evergine.Common;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Graphics.Effects.Models;
using Evergine.Framework.Graphics.Materials;
using Evergine.HLSLEverywhere;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    public class EffectExporter : AssetExporter<EffectMetaFile, EffectProfile>
    {
        /// <summary>
        /// The source directory folder inside an effect metafile directory.
        /// </summary>
        public static readonly string SourceDirectory = "Sources";
        /// <summary>
        /// The compiled directory folder to put in inside an effect metafile directory.
        /// </summary>
        public static readonly string CompiledDirectory = "Compiled";

        /// <inheritdoc />
        public override string Extension => EvergineAssetFileExtensions.EffectFileExtension;

        /// <inheritdoc />
        protected override async Task<List<AssetPart>> GenerateAssetParts(EffectMetaFile asset, EffectProfile profile, ExportContext exportContext)
        {
            List< AssetPart> result = new List<AssetPart>();
            List<FileInfoPart> files = new List<FileInfoPart>();
            // The backend is resolved once, from the effect profile or the project profile, and is
            // used both for translation and for the info part.
            GraphicsBackend backend = profile.GetGraphicsBackend(exportContext.ProjectProfile);

            EffectInfoPart infoPart;
            // Resolves to false when the profile defers to the platform and there is no project
            // profile.
            if (profile.GetCompileParameter(exportContext.ProjectProfile))
            {
                // Full paths of the content directories, scanned later for material metafiles that
                // reference this effect.
                string[] projectContents = exportContext.Contents
                    .Select(x => x.FullPath).ToArray();

                // Sources must be read before compiling, because the compile step takes its shader
                // text from the first entry of this list.
                await ExportSourceCodeShaders(asset, files);

                // Only the first source file is analyzed and compiled; First throws if the Sources
                // directory is missing or holds no files.
                string sourceCode = files.First().AsText;
                ExportCompiledShaders(asset.Id, sourceCode, exportContext.ProjectProfile, profile, backend, out var dirGroups, out var precompiledPasses, out var precompiledResourceLayout, files, projectContents);

                // FileCount covers both the source files and the compiled stage files appended
                // after them.
                infoPart = new EffectInfoPart()
                {
                    ShaderLanguage = backend,
                    EffectType = EffectInfoPart.EffectExportTypes.Compiled,
                    FileCount = files.Count,
                    DirectivesGroups = dirGroups,
                    PrecompiledPasses = precompiledPasses,
                    PrecompiledResourceLayoutInfo = precompiledResourceLayout
                };
            }
            else
            {
                // Source-only export: no analysis is done, so the info part carries no directives
                // groups or passes.
                await ExportSourceCodeShaders(asset, files);
                infoPart = new EffectInfoPart()
                {
                    ShaderLanguage = backend,
                    EffectType = EffectInfoPart.EffectExportTypes.Source,
                    FileCount = files.Count
                };
            }

            // The info part goes first, then the files in the order they were appended.
            result.Add(infoPart);
            result.AddRange(files);
            return result;
        }

        /// <summary>
        /// Fills the three out values from the analyzer and appends one part per compiled stage to
        /// files. precompiledPasses starts empty on each call.
        /// </summary>
        private void ExportCompiledShaders(
            Guid id,
            string shaderSource,
            ProjectProfile projectProfile,
            EffectProfile profile,
            GraphicsBackend graphicsBackend,
            out DirectivesGroup[] directivesGroups,
            out List<PrecompiledPass> precompiledPasses,
            out GraphicsResourceInfo[] precompiledResourceLayoutInfo,
            List<FileInfoPart> files,
            string[] projectContents)
        {
            precompiledPasses = new List<PrecompiledPass>();

            // Create shader analyzer to get sections parsed and extract shader parameters
            ShaderAnalyzer analyzer = new ShaderAnalyzer();
            // The directives groups, pass names and resource layout read below all come from this
            // parse.
            analyzer.ReadSource(shaderSource);

            // Analyze sections
            directivesGroups = analyzer.DirectivesGroups.ToArray();
            string[] passesNames = analyzer.PassesNames;

            precompiledResourceLayoutInfo = analyzer.ResourceLayoutInfo;

            // The list starts with one combination holding a single empty string. In the filtered
            // branch this becomes an empty array, unless the effect declares an empty directive
            // name.
            List<string[]> directivesCombinations = new List<string[]>
            {
                new[] { string.Empty }     // empty directive list is required
            };

            // True only when the profile's MandatoryCombinations is exactly "All".
            if (profile.CompileAllCombinations)
            {
                // Add all posible combinations
                directivesCombinations.AddRange(analyzer.GenerateAllDirectivesCombination());
            }
            else
            {
                // Get all directives in effect
                var allEffectDirectives = analyzer.DirectivesGroups.SelectMany(dg => dg.Directives).Distinct().Where(d => !d.ToLower().EndsWith("_off")).ToArray();

                // Each combination here is appended to material and mandatory directives below.
                // Directives ending in "_off" (any case) are left out of allEffectDirectives, so
                // the filtering step drops them.
                string[][] projectProfileCombinations;
                // With no project combinations, a single empty combination keeps the later loops
                // running once. A material with [A] then yields just [A].
                if (string.IsNullOrEmpty(projectProfile?.AdditionalEffectTechniqueCombinations))
                {
                    projectProfileCombinations = new[] { Array.Empty<string>() };
                }
                else
                {
                    // Example: "A-B, C" splits to "A-B" and "C", which become [A,B] and [C].
                    var directivesString = Array.ConvertAll(projectProfile.AdditionalEffectTechniqueCombinations.Split(','), p => p.Trim());
                    projectProfileCombinations = directivesString.Select(c => EffectProfile.GetDirectivesFromCombinationString(c)).ToArray();

                    // Filter directives only present in the effect
                    projectProfileCombinations = projectProfileCombinations.Select(d => FilterDirectives(d, allEffectDirectives))
                        .Distinct(new StringArrayComparer()).ToArray();

                    // Adds combinations of project
                    directivesCombinations.AddRange(projectProfileCombinations);
                }

                // Adds combinations of project
                directivesCombinations.AddRange(this.UsedDirectivesCombinationsInProject(projectProfileCombinations, projectContents, id));

                // Adds mandatory combinations from Profile
                var additionalCombinations = profile.GetMandatoryCombinations(projectProfileCombinations);
                // After the mandatory combinations are added, every combination is filtered to
                // this effect's directives and deduplicated by element order. For example, [A,X,B]
                // with effect directives {A,B} becomes [A,B], and a second [A,B] is dropped.
                directivesCombinations.AddRange(additionalCombinations);

                // Filter directives only present in the effect and the remove duplicates.
                directivesCombinations = directivesCombinations
                    .Select(d => FilterDirectives(d, allEffectDirectives))
                    .Distinct(new StringArrayComparer())
                    .ToList();
            }

            // Precompile effect
            for (int i = 0; i < passesNames.Length; i++)
            {
                // Every pass is compiled against the same list of combinations.
                string passName = passesNames[i];

                // Find pass
                PassSection pass = analyzer.FindPass(passName);

                // A lookup by name, so a repeated pass name adds its combinations to the existing
                // entry instead of creating a second one.
                var precompiledPass = precompiledPasses.FirstOrDefault(p => p.PassName == passName);
                if (precompiledPass == null)
                {
                    precompiledPass = new PrecompiledPass()
                    {
                        PassName = passName,
                        EntryPoints = pass.EntryPoints,
                        RequiredWith = pass.RequiredWith,
                        UsedDirectives = pass.UsedDirectives,
                        CompilerParameters = pass.CompilerParameters,
                        OverridedRenderLayerProperties = pass.OverridedRenderLayerProperties,
                        ThreadGroupSize = pass.ThreadGroupSize,
                        Combinations = new List<PrecompiledCombination>()
                    };

                    precompiledPasses.Add(precompiledPass);
                }

                if (directivesCombinations.Count == 0)
                {
                    var directives = Array.Empty<string>();
                    this.PrecompileCombination(graphicsBackend, files, analyzer, pass, precompiledPass, directives);
                }
                else
                {
                    // PrecompileCombination skips combinations whose normalized hash is already
                    // present, so duplicates after normalization cost nothing.
                    foreach (var directives in directivesCombinations)
                    {
                        this.PrecompileCombination(graphicsBackend, files, analyzer, pass, precompiledPass, directives);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the order and any repeats of currentDirectives and drops names the effect does not
        /// declare.
        /// </summary>
        private string[] FilterDirectives(string[] currentDirectives, string[] allEffectDirectives)
        {
            return currentDirectives.Where(c => allEffectDirectives.Contains(c)).ToArray();
        }

        private void PrecompileCombination(
            GraphicsBackend graphicsBackend,
            List<FileInfoPart> files,
            ShaderAnalyzer analyzer,
            PassSection pass,
            PrecompiledPass precompiledPass,
            string[] directives)
        {
            // The combination is first checked against the directives the pass uses, and the hash
            // is taken over the result together with the pass name. Two inputs that give the same
            // hash are compiled once per pass.
            string[] checkedDirectives = EffectHelper.CheckDirectives(pass.UsedDirectives, directives);
            int hashcode = EffectHelper.GetPassAndDirectivesHashCode(pass.Name, checkedDirectives);

            // The Hash is the key for skipping work; a combination is added only after its stage
            // files exist.
            if (!precompiledPass.Combinations.Exists(c => c.Hash == hashcode))
            {
                // Preprocess the shader to get a clean version
                PreprocessShader cleanedSource = analyzer.Preprocess(pass.Name, checkedDirectives);
                // The input layout is derived from the preprocessed source for this pass and
                // directive set.
                InputLayouts inputLayout = analyzer.GetInputLayout(pass.Name, cleanedSource);

                PrecompiledCombination precompiledCombination = new PrecompiledCombination(pass.Name, checkedDirectives, inputLayout, cleanedSource.ResourceLayoutUsage);

                // Precompile compact pass
                this.Precompile(graphicsBackend, cleanedSource, pass, hashcode, precompiledCombination, files);
                // Added after Precompile has set its stage file indices.
                precompiledPass.Combinations.Add(precompiledCombination);
            }
        }

        /// <summary>
        /// Appends one file part per stage that has an entry point and records that part's index on
        /// the combination.
        /// </summary>
        private void Precompile(
            GraphicsBackend graphicsBackend,
            PreprocessShader cleanedSource,
            PassSection pass,
            int hashcode,
            PrecompiledCombination compiledCombination,
            List<FileInfoPart> files)
        {
            // For each valid shader stage for current backend
            foreach (var stage in ShaderStagesHelpers.ShaderStagesArray)
            {
                // Get entry point and if not null precompile
                var entryPoint = pass.EntryPoints.GetEntryPoint(stage);

                // Stages with no entry point in this pass produce no file.
                if (!string.IsNullOrEmpty(entryPoint))
                {
                    //Pick byte code from backend.
                    var shaderBytes = GetShaderBackendByteCode(graphicsBackend, cleanedSource, stage, entryPoint, pass.CompilerParameters);

                    //Save byte code on file info part
                    //filename = hashcode.stage
                    string fileName = string.Format("{0}.{1}", hashcode, stage);
                    // files.Count before the Add is the index the new part will have in files. For
                    // example, 3 source files plus 2 earlier stage files give index 5. The file
                    // name is the hash followed by the stage name.
                    compiledCombination.SetStageFilename(stage, files.Count);
                    files.Add(new FileInfoPart(fileName, shaderBytes));
                }
            }
        }

        /// <summary>
        /// Adds one FileInfoPart per file metafile in the Sources subdirectory, named after its
        /// asset item. It adds nothing when that subdirectory is absent.
        /// </summary>
        private async Task ExportSourceCodeShaders(EffectMetaFile asset, List<FileInfoPart> files)
        {
            AssetItem sources = asset.FindAssetItem<DirectoryMetaFile>(EffectExporter.SourceDirectory, false);
            if (sources == null)
            {
                return;
            }

            DirectoryMetaFile sourcesMetaFile = sources.Asset as DirectoryMetaFile;
            List<AssetItem> shaders = sourcesMetaFile.FindAssetItems<FileMetaFile>();
            foreach (var item in shaders)
            {
                // Each stream is disposed once its part has been read.
                FileMetaFile fileItem = item.Asset as FileMetaFile;
                ContentFile file = fileItem.SourceFile;

                using (var stream = file.FileInfo.OpenRead())
                {
                    FileInfoPart info = await FileInfoPart.ReadAsync(item.Name, stream).ConfigureAwait(false);
                    files.Add(info);
                }
            }
        }

        /// <summary>
        /// DirectX 11 and 12 keep the preprocessed HLSL as UTF-8 text; every other backend goes
        /// through translation.
        /// </summary>
        private byte[] GetShaderBackendByteCode(GraphicsBackend graphicsBackend, PreprocessShader cleanedSource, ShaderStages stage, string entryPoint, CompilerParameters parameters)
        {
            byte[] shaderData;
            if (graphicsBackend == GraphicsBackend.DirectX11 ||
                graphicsBackend == GraphicsBackend.DirectX12)
            {
                shaderData = Encoding.UTF8.GetBytes(cleanedSource.ShaderCode);
            }
            else
            {
                shaderData = this.TranslateShaderToBackend(graphicsBackend, cleanedSource, stage, entryPoint, parameters);
            }

            return shaderData;
        }

        /// <summary>
        /// Translates the preprocessed HLSL with HLSLTranslator: GLSL 450 for OpenGL, ESSL 100, 300
        /// and 310 for WebGL1, WebGL2 and OpenGLES, Metal with 450, and binary SPIR-V for Vulkan.
        /// Text results are UTF-8 encoded, and unlisted backends keep the HLSL text.
        /// </summary>
        private byte[] TranslateShaderToBackend(
            GraphicsBackend graphicsBackend,
            PreprocessShader cleanedSource,
            ShaderStages stage,
            string entryPoint,
            CompilerParameters parameters)
        {
            byte[] data;
            string translatedCode = cleanedSource.ShaderCode;
            switch (graphicsBackend)
            {
                case GraphicsBackend.OpenGL:
                    translatedCode = HLSLTranslator.HLSLTo(translatedCode, stage, parameters.Profile, entryPoint, ShadingLanguage.GLSL, 450);
                    data = Encoding.UTF8.GetBytes(translatedCode);
                    break;
                case GraphicsBackend.WebGL1:
                    translatedCode = HLSLTranslator.HLSLTo(translatedCode, stage, parameters.Profile, entryPoint, ShadingLanguage.ESSL, 100);
                    data = Encoding.UTF8.GetBytes(translatedCode);
                    break;
                case GraphicsBackend.WebGL2:
                    translatedCode = HLSLTranslator.HLSLTo(translatedCode, stage, parameters.Profile, entryPoint, ShadingLanguage.ESSL, 300);
                    data = Encoding.UTF8.GetBytes(translatedCode);
                    break;
                case GraphicsBackend.OpenGLES:
                    translatedCode = HLSLTranslator.HLSLTo(translatedCode, stage, parameters.Profile, entryPoint, ShadingLanguage.ESSL, 310);
                    data = Encoding.UTF8.GetBytes(translatedCode);
                    break;

                case GraphicsBackend.Metal:
                    translatedCode = HLSLTranslator.HLSLTo(translatedCode, stage, parameters.Profile, entryPoint, ShadingLanguage.Metal, 450);
                    data = Encoding.UTF8.GetBytes(translatedCode);
                    break;
                case GraphicsBackend.Vulkan:
                    data = HLSLTranslator.HLSLToBinarySPIRV(translatedCode, stage, parameters.Profile, entryPoint);
                    break;
                default:
                    data = Encoding.UTF8.GetBytes(translatedCode);
                    break;
            }
            return data;
        }

        /// <summary>
        /// Recursively scans each content directory for material metafiles that use this effect. It
        /// joins each material's active directives with every project combination, material
        /// directives first. Example: material [A] with project combinations [] and [B] gives [A]
        /// and [A,B].
        /// </summary>
        private List<string[]> UsedDirectivesCombinationsInProject(string[][] projectProfileCombinations, string[] projectContents, Guid effectId)
        {
            var result = new Dictionary<int, string[]>();

            foreach (var item in projectContents)
            {
                var folder = new DirectoryInfo(item);

                FileInfo[] materialFiles = folder.GetFiles(
                    $"*{MaterialMetaFile.Extension}",
                    SearchOption.AllDirectories);

                foreach (var file in materialFiles)
                {
                    string materialPath = file.FullName;

                    ContentDirectory contentDirectory = new ContentDirectory(Path.GetDirectoryName(materialPath));
                    ContentFile materialMetafile = new ContentFile(materialPath, contentDirectory);
                    // Each material file is read on its own, with its containing folder as the
                    // content directory.
                    var material = AssetExporterManager.ReadAsset(materialMetafile) as MaterialMetaFile;

                    if (material.MaterialInfo.EffectID == effectId)
                    {
                        string[] materialDirectives = material.MaterialInfo.ActiveDirectives;

                        for (int i = 0; i < projectProfileCombinations.Length; i++)
                        {
                            string[] newDirective = new string[materialDirectives.Length + projectProfileCombinations[i].Length];

                            materialDirectives.CopyTo(newDirective, 0);
                            projectProfileCombinations[i].CopyTo(newDirective, materialDirectives.Length);
                            int directivesHashCode = EffectHelper.GetDirectivesHashCode(newDirective);

                            // Keyed by EffectHelper.GetDirectivesHashCode; the first array seen
                            // for a given hash is the one kept.
                            if (!result.ContainsKey(directivesHashCode))
                            {
                                result.Add(directivesHashCode, newDirective);
                            }
                        }
                    }
                }
            }

            return result.Values.ToList();
        }
    }
}
