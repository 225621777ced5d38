/*
 * Compiles an effect's HLSL source into one GPU shader object per shader stage for the active
 * graphics backend, then assembles those shaders into a pipeline shader state. CompileShader walks
 * the stages, asks the entry points for each stage's function name, and passes each named stage to
 * CompileCombinationStage. That method emits SPIR-V for Vulkan, passes HLSL unchanged to the
 * graphics context for DirectX 11/12, and translates the source first for other backends. The
 * shaders are kept in a per-stage array owned by the instance, so GetShaderStateDescription reads
 * back whatever CompileShader stored there.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Graphics.Effects.Models;
using Evergine.HLSLEverywhere;

namespace Evergine.Framework.Graphics.Effects.Compiler
{
    /// <summary>
    /// Class ShaderCompiler.
    /// </summary>
    public class ShaderCompiler
    {
        private readonly GraphicsContext graphicsContext;

        /// <summary>
        /// All the combination graphics shaders.
        /// </summary>
        private Shader[] shaders;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShaderCompiler"/> class.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        public ShaderCompiler(GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
            // One slot per stage, sized by ShaderStagesHelpers.ShaderStagesCount. A slot stays
            // null until CompileShader creates a shader for that stage.
            this.shaders = new Shader[ShaderStagesHelpers.ShaderStagesCount];
        }

        /// <summary>
        /// Compiles all the shader stages source code.
        /// </summary>
        /// <param name="cleanedSource">The source code.</param>
        /// <param name="entryPoints">Entry points to shader stage.</param>
        /// <param name="parameters">Compiler parameters.</param>
        /// <returns>Compilation result.</returns>
        public CompilationResult CompileShader(PreprocessShader cleanedSource, EntryPoints entryPoints, CompilerParameters parameters)
        {
            // stageIndex advances for every stage, including skipped ones, so each shader lands in
            // the slot matching the stage's position in ShaderStagesArray.
            // GetShaderStateDescription reads slots through ShaderStagesHelpers.IndexOf, so the
            // two orderings must agree.
            int stageIndex = 0;
            foreach (ShaderStages stage in ShaderStagesHelpers.ShaderStagesArray)
            {
                // A null entryPoints yields null for every stage, so nothing is compiled. Any
                // stage whose name is null or empty is skipped.
                string entryPoint = entryPoints?.GetEntryPoint(stage);
                if (!string.IsNullOrEmpty(entryPoint))
                {
                    CompilationResult result = this.CompileCombinationStage(this.graphicsContext.BackendType, cleanedSource, stage, entryPoint, parameters);
                    // The first failing stage stops the loop and its result is returned. Shaders
                    // already created for earlier stages remain in the array.
                    if (result.HasErrors)
                    {
                        return result;
                    }

                    var shaderDescription = new ShaderDescription()
                    {
                        Stage = stage,
                        MainFunctionName = entryPoint,
                        ByteCode = result.ByteCode
                    };

                    // Slots are written only here and are never cleared, so a stage compiled by an
                    // earlier call keeps its shader if a later call has no entry point for it.
                    this.shaders[stageIndex] = this.graphicsContext.Factory.CreateShader(ref shaderDescription);
                }

                stageIndex++;
            }

            // On success the returned value is the type's default rather than any stage's result;
            // the compiled shaders are reached through GetShaderStateDescription.
            return default(CompilationResult);
        }

        /// <summary>
        /// Complies the combination in the desired stage to the current platform.
        /// </summary>
        /// <param name="graphicsBackend">Compilation backend.</param>
        /// <param name="cleanedSource">The source code.</param>
        /// <param name="stage">The shader stage.</param>
        /// <param name="entryPoint">Shader entry point.</param>
        /// <param name="parameters">Compiler parameters.</param>
        /// <returns>Compilation result.</returns>
        public CompilationResult CompileCombinationStage(
            GraphicsBackend graphicsBackend,
            PreprocessShader cleanedSource,
            ShaderStages stage,
            string entryPoint,
            CompilerParameters parameters)
        {
            CompilationResult result = default(CompilationResult);

            // Debug info on the context overrides the caller's compilation mode. This happens
            // before the Vulkan branch reads the mode to choose its debug flag.
            if (this.graphicsContext.EnableShaderDebugInfo)
            {
                parameters.CompilationMode = CompilationMode.Debug;
            }

            string shaderCode = cleanedSource.ShaderCode;

            if (graphicsBackend == GraphicsBackend.Vulkan)
            {
                result = CompileVulkanCompilation(stage, entryPoint, parameters, shaderCode);
            }
            else
            {
                // DirectX 11 and 12 compile the HLSL unchanged. Every other non-Vulkan backend is
                // translated first, and TranslateToNonHLSL throws for any backend it has no
                // mapping for.
                if (graphicsBackend != GraphicsBackend.DirectX11 && graphicsBackend != GraphicsBackend.DirectX12)
                {
                    shaderCode = TranslateToNonHLSL(graphicsBackend, stage, entryPoint, parameters, shaderCode);
                }

                result = this.graphicsContext.ShaderCompile(shaderCode, entryPoint, stage, parameters);
            }

            return result;
        }

        private static string TranslateToNonHLSL(
            GraphicsBackend graphicsBackend,
            ShaderStages stage,
            string entryPoint,
            CompilerParameters parameters,
            string shaderCode)
        {
            ShadingLanguage shadingLanguage;
            // GLSL, Metal and HLSL3 targets use 450. OpenGL ES overrides it, so OpenGLES becomes
            // GLSLES version 310.
            int version = 450;

            switch (graphicsBackend)
            {
                case GraphicsBackend.OpenGL:
                    shadingLanguage = ShadingLanguage.GLSL;
                    break;
                case GraphicsBackend.OpenGLES:
                    shadingLanguage = ShadingLanguage.GLSLES;
                    version = 310;
                    break;
                case GraphicsBackend.Metal:
                    shadingLanguage = ShadingLanguage.MSL_MAC;
                    break;
                case GraphicsBackend.DirectX9:
                    shadingLanguage = ShadingLanguage.HLSL3;
                    break;
                default:
                    throw new Exception($"Backend '{graphicsBackend}' not supported");
            }

            shaderCode = HLSLTranslator.HLSLTo(shaderCode, stage, parameters.Profile, entryPoint, shadingLanguage, version);
            return shaderCode;
        }

        private static CompilationResult CompileVulkanCompilation(ShaderStages stage, string entryPoint, CompilerParameters parameters, string shaderCode)
        {
            // Vulkan bypasses the context's compiler: the translator turns HLSL straight into
            // SPIR-V bytes, requesting debug symbols only in Debug mode.
            bool debug = parameters.CompilationMode == CompilationMode.Debug;
            byte[] byteCodes = HLSLTranslator.HLSLToBinarySPIRV(shaderCode, stage, parameters.Profile, entryPoint, debug);

            return new CompilationResult(byteCodes, false, 0, null);
        }

        /// <summary>
        /// Gets the ShaderStateDescription.
        /// </summary>
        /// <returns>ShaderStateDescription.</returns>
        public ShaderStateDescription GetShaderStateDescription()
        {
            // A compute shader takes precedence. If its slot is filled, only it is returned, and
            // any graphics-stage shaders in the array are ignored.
            if (this.shaders[ShaderStagesHelpers.IndexOf(ShaderStages.Compute)] is not null)
            {
                return new ComputeShaderStateDescription()
                {
                    ComputeShader = this.shaders[ShaderStagesHelpers.IndexOf(ShaderStages.Compute)]
                };
            }

            // Stages without a compiled shader stay null in the description; for example, a
            // vertex-and-pixel effect yields null hull, domain and geometry shaders.
            var shaderStateDescription = new GraphicsShaderStateDescription()
            {
                VertexShader = this.shaders[ShaderStagesHelpers.IndexOf(ShaderStages.Vertex)],
                HullShader = this.shaders[ShaderStagesHelpers.IndexOf(ShaderStages.Hull)],
                DomainShader = this.shaders[ShaderStagesHelpers.IndexOf(ShaderStages.Domain)],
                GeometryShader = this.shaders[ShaderStagesHelpers.IndexOf(ShaderStages.Geometry)],
                PixelShader = this.shaders[ShaderStagesHelpers.IndexOf(ShaderStages.Pixel)]
            };

            return shaderStateDescription;
        }
    }
}
