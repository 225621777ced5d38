using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Graphics.Effects.Models;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// The effect created from a precompiled effect asset.
    /// </summary>
    public class EffectFromFile : Effect
    {
        /// <summary>
        /// The effect asset.
        /// </summary>
        protected EffectAssets asset;

        /// <inheritdoc />
        public override ShaderAnalyzer.EffectTypes EffectType
        {
            // The type is computed from the asset each time it is read, and is not cached.
            get { return this.GetEffectType(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectFromFile" /> class.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        /// <param name="asset">The effect asset.</param>
        public EffectFromFile(GraphicsContext graphicsContext, EffectAssets asset)
            : this(graphicsContext, asset, null, new string[] { }, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectFromFile" /> class.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        /// <param name="asset">The effect asset.</param>
        /// <param name="passName">The pass name used to check if the pass is required with the directives active.</param>
        /// <param name="activeDirectives">The active directives.</param>
        /// <param name="lazyInitialization">Indicates whether the technique must be compiled at initialization.</param>
        public EffectFromFile(GraphicsContext graphicsContext, EffectAssets asset, string passName, string[] activeDirectives, bool lazyInitialization = false)
        {
            // The cache and the shared resources are created before the optional eager technique
            // load, which relies on both.
            this.graphicsContext = graphicsContext;
            this.asset = asset;

            // Create cache
            this.techniquesCached = new Dictionary<int, EffectTechnique>();

            // Setup resources required
            this.graphicsResourcesInfo = asset.ResourceLayoutInfo;
            // The resource layout comes from the asset, so shared buffers are sized from the
            // stored layout and no source analysis is needed.
            this.CreateSharedResources();

            // Passes and directive groups are taken from the asset as they are. CollectDirectives
            // returns this array directly.
            this.passes = asset.Passes;
            this.directivesGroups = asset.DirectivesGroups;

            // When loading is eager, a missing pass or combination only traces an error. The
            // constructor still completes.
            if (!lazyInitialization)
            {
                // Compile the current shader with the specified directives.
                this.GetEffectTechnique(passName, activeDirectives);
            }
        }

        /// <summary>
        /// Gets the effect technique (compiles and creates resources if it was not previously done) with the specified parameters.
        /// </summary>
        /// <param name="passName">The pass name. To retrive the availabled passes, check Passes property.</param>
        /// <param name="activeDirectives">The required active directives. To retrive the possible active directives, check Directives.</param>
        /// <returns>Effect technique</returns>
        public override EffectTechnique GetEffectTechnique(string passName, string[] activeDirectives)
        {
            // Select pass
            if (string.IsNullOrEmpty(passName))
            {
                // Requires the asset to list at least one pass.
                passName = this.passes[0];
            }

            // Select precompiled passes
            PrecompiledPass precompiledPass = this.FindPrecompiledPass(passName);
            // FindPrecompiledPass has already traced the missing pass, so the method just returns
            // null here.
            if (precompiledPass == null)
            {
                return null;
            }

            if (activeDirectives == null || activeDirectives.Length == 0)
            {
                // Defaults to the directives of the pass's first combination. A pass with no
                // combinations would throw here.
                activeDirectives = precompiledPass.Combinations.First().Directives;
            }
            else
            {
                // As with effects built from code, directives the pass does not use are dropped so
                // they match the stored combinations.
                string[] activeDirectivesPass = EffectHelper.CheckDirectives(precompiledPass.UsedDirectives, activeDirectives);
                activeDirectives = activeDirectivesPass;
            }

            // Calculate hash of the current techinique (pass + directives)
            int hashCode = EffectHelper.GetPassAndDirectivesHashCode(passName, activeDirectives);

            // If the technique is already cached, return the technique
            if (this.techniquesCached.TryGetValue(hashCode, out EffectTechnique effectTechnique))
            {
                // A cache hit skips both the combination lookup and any shader creation.
                return effectTechnique;
            }

            // Search for a already compiled shader with the same pass and used directives
            var combination = precompiledPass.Combinations.Where(c => c.Hash == hashCode).FirstOrDefault();
            // Only combinations stored in the asset can be built. No other variant can be compiled
            // at runtime.
            if (combination == null)
            {
                Trace.TraceError($"Precompiled shader: {this.Id} with pass: {passName} and directives: [{string.Join("-", activeDirectives)}] not found.");
                return null;
            }

            // Create the technique for the current pass
            ShaderStateDescription shaderStateDescription = null;

            // Graphics passes check at most this many stages from ShaderStagesArray, taken in that
            // array's order.
            int numStagesRelevant = ShaderStagesHelpers.RasterizationShaderStagesCount;

            // A combination with a compute part index becomes a compute technique, and any
            // graphics stages are ignored.
            if (combination.ComputeFileInfoPartIndex != -1)
            {
                ComputeShaderStateDescription computeShaderStateDescription = new ComputeShaderStateDescription();

                // Compute shader
                {
                    ShaderStages shaderStage = ShaderStages.Compute;
                    var shaderBytes = this.asset.GetByteCode(combination, shaderStage);

                    // A stage with no stored bytes is left unset. Destroy tolerates a null shader.
                    if (shaderBytes != null)
                    {
                        string entryPoint = precompiledPass.EntryPoints.GetEntryPoint(shaderStage);

                        // Compile from source
                        if (this.graphicsContext.BackendType == GraphicsBackend.DirectX11 || this.graphicsContext.BackendType == GraphicsBackend.DirectX12)
                        {
                            // On DirectX 11 and 12 the stored bytes hold UTF-8 shader source,
                            // which is compiled here on each technique creation. Other backends
                            // receive the stored bytes directly.
                            var shaderSource = Encoding.UTF8.GetString(shaderBytes);
                            shaderBytes = this.graphicsContext.ShaderCompile(shaderSource, entryPoint, shaderStage, precompiledPass.CompilerParameters).ByteCode;
                        }

                        ShaderDescription shaderDesc = new ShaderDescription(shaderStage, entryPoint, shaderBytes);
                        var shader = this.graphicsContext.Factory.CreateShader(ref shaderDesc);
                        computeShaderStateDescription.ComputeShader = shader;
                    }
                }

                shaderStateDescription = computeShaderStateDescription;
            }
            else
            {
                GraphicsShaderStateDescription graphicsShaderStateDescription = new GraphicsShaderStateDescription();

                // Only stages that have stored bytes produce shaders. Each shader is assigned to
                // the matching slot of the description.
                for (int i = 0; i < numStagesRelevant; ++i)
                {
                    ShaderStages shaderStage = ShaderStagesHelpers.ShaderStagesArray[i];
                    var shaderBytes = this.asset.GetByteCode(combination, shaderStage);

                    if (shaderBytes != null)
                    {
                        string entryPoint = precompiledPass.EntryPoints.GetEntryPoint(shaderStage);

                        // Compile from source
                        if (this.graphicsContext.BackendType == GraphicsBackend.DirectX11 || this.graphicsContext.BackendType == GraphicsBackend.DirectX12)
                        {
                            var shaderSource = Encoding.UTF8.GetString(shaderBytes);
                            shaderBytes = this.graphicsContext.ShaderCompile(shaderSource, entryPoint, shaderStage, precompiledPass.CompilerParameters).ByteCode;
                        }

                        ShaderDescription shaderDesc = new ShaderDescription(shaderStage, entryPoint, shaderBytes);
                        var shader = this.graphicsContext.Factory.CreateShader(ref shaderDesc);

                        switch (shaderStage)
                        {
                            // Undefined and unknown stages are ignored. A shader created for such
                            // a stage would not be referenced by the description.
                            case ShaderStages.Undefined:
                                break;
                            case ShaderStages.Vertex:
                                graphicsShaderStateDescription.VertexShader = shader;
                                break;
                            case ShaderStages.Hull:
                                graphicsShaderStateDescription.HullShader = shader;
                                break;
                            case ShaderStages.Domain:
                                graphicsShaderStateDescription.DomainShader = shader;
                                break;
                            case ShaderStages.Geometry:
                                graphicsShaderStateDescription.GeometryShader = shader;
                                break;
                            case ShaderStages.Pixel:
                                graphicsShaderStateDescription.PixelShader = shader;
                                break;
                            default:
                                break;
                        }
                    }
                }

                // The input layout stored with the combination is used, so no reflection happens
                // at runtime.
                graphicsShaderStateDescription.ShaderInputLayout = combination.InputLayouts;

                // Add texture bindings
                EffectHelper.AddedResourceBindingData(ref graphicsShaderStateDescription, ref this.graphicsResourcesInfo);

                shaderStateDescription = graphicsShaderStateDescription;
            }

            // Get resource layout (all resources with the stage and usage where they are required)
            ResourceLayout resourceLayout = this.GetResourceLayout(combination.GraphicsResourcesUsage);

            // Create the new technique
            effectTechnique = new EffectTechnique(
                passName,
                activeDirectives,
                hashCode,
                combination.GraphicsResourcesUsage,
                shaderStateDescription,
                resourceLayout,
                precompiledPass.OverridedRenderLayerProperties,
                precompiledPass.ThreadGroupSize);

            // Cache the technique
            this.techniquesCached.Add(hashCode, effectTechnique);

            // Techniques are cached by hash, and each one owns the shaders created above.
            return effectTechnique;
        }

        /// <summary>
        /// Determines whether a pass is required with specified directives.
        /// </summary>
        /// <param name="passName">Name of the pass.</param>
        /// <param name="activeDirectives">The directives.</param>
        /// <returns>
        ///   <c>true</c> if pass is required; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsPassRequiredWithDirectives(string passName, string[] activeDirectives)
        {
            // An unknown pass name is reported as not required after the error has been traced.
            var pass = this.FindPrecompiledPass(passName);
            if (pass == null)
            {
                return false;
            }

            string[] requiredWith = pass.RequiredWith;
            // A null RequiredWith means the pass always runs. Otherwise any one matching directive
            // is enough.
            if (requiredWith == null)
            {
                return true;
            }

            for (int j = 0; j < requiredWith.Length; j++)
            {
                string req = requiredWith[j];
                for (int i = 0; i < activeDirectives?.Length; i++)
                {
                    if (activeDirectives[i] == req)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds a pass by its name.
        /// </summary>
        /// <param name="passName">Name of the pass.</param>
        /// <returns>A precompiled pass.</returns>
        private PrecompiledPass FindPrecompiledPass(string passName)
        {
            // Returns the first pass with a matching name, or null when there is none, after
            // tracing an error.
            var pass = this.asset.PrecompiledPasses.FirstOrDefault(p => p.PassName == passName);

            if (pass == null)
            {
                Trace.TraceError("Precompiled shader with pass: " + passName + " not found.");
            }

            return pass;
        }

        /// <summary>
        /// Gets the effect type.
        /// </summary>
        /// <returns>Returns the effect type.</returns>
        private ShaderAnalyzer.EffectTypes GetEffectType()
        {
            // An asset counts as Compute if any combination of any pass has a compute part.
            // Everything else is reported as Graphics.
            if (this.asset.PrecompiledPasses.SelectMany(x => x.Combinations).Any(x => x.ComputeFileInfoPartIndex != -1))
            {
                return ShaderAnalyzer.EffectTypes.Compute;
            }
            else
            {
                return ShaderAnalyzer.EffectTypes.Graphics;
            }
        }
    }
}
