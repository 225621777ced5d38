using System;
using System.Collections.Generic;
using System.Diagnostics;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Graphics.Effects.Compiler;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Effect created from HLSL string source.
    /// </summary>
    public class EffectFromCode : Effect
    {
        /// <summary>
        /// The source of the HLSL shader.
        /// </summary>
        protected string shaderSource;

        /// <summary>
        /// The FX analyzer.
        /// </summary>
        protected ShaderAnalyzer analyzer;

        /// <summary>
        /// The FX compiler.
        /// </summary>
        protected ShaderCompiler compiler;

        /// <summary>
        /// Gets the effect type.
        /// </summary>
        public override ShaderAnalyzer.EffectTypes EffectType => this.analyzer.GetEffectType();

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectFromCode" /> class.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        /// <param name="shaderSource">The shader source.</param>
        public EffectFromCode(GraphicsContext graphicsContext, string shaderSource)
            : this(graphicsContext, shaderSource, null, new string[] { }, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectFromCode" /> class.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        /// <param name="shaderSource">The shader source.</param>
        /// <param name="passName">The pass name used to check if the pass is required with the directives active.</param>
        /// <param name="activeDirectives">The active directives. If null is provided, the shader will be analyzed to load the default directives</param>
        /// <param name="lazyInitialization">Indicates whether the technique must be compiled at initialization.</param>
        /// <exception cref="System.Exception">Compiler error.</exception>
        public EffectFromCode(GraphicsContext graphicsContext, string shaderSource, string passName = null, string[] activeDirectives = null, bool lazyInitialization = false)
        {
            // The context and the technique cache are set before anything else runs, because
            // shared resource creation and eager compilation both depend on them.
            this.graphicsContext = graphicsContext;
            this.shaderSource = shaderSource;

            // Create cache
            this.techniquesCached = new Dictionary<int, EffectTechnique>();

            // Read source and setup analizer
            this.analyzer = new ShaderAnalyzer();
            // The source is analyzed once, here. Passes, directives and the resource layout are
            // all read from the analyzer afterwards.
            this.analyzer.ReadSource(shaderSource);

            // A Library effect only provides functions to other shaders. It gets no resources,
            // compiler or passes, so GetEffectTechnique and SelectPass cannot be used on it.
            if (this.analyzer.GetEffectType() != ShaderAnalyzer.EffectTypes.Library)
            {
                this.graphicsResourcesInfo = this.analyzer.ResourceLayoutInfo;
                // Shared buffers are created eagerly here, so the lazy path in the
                // SharedCBufferBySlot getter is not taken for effects built from code.
                this.CreateSharedResources();

                // Create compiler instance
                this.compiler = new ShaderCompiler(graphicsContext);

                // Store pass tech configuration
                this.passes = this.analyzer.PassesNames;

                // When initialization is eager, a compile failure does not throw.
                // GetEffectTechnique only traces it and returns null.
                if (!lazyInitialization)
                {
                    // Compile the current shader with the specified directives.
                    this.GetEffectTechnique(passName, activeDirectives);
                }
            }
        }

        /// <summary>
        /// Get a library section
        /// </summary>
        /// <returns>Return library section</returns>
        public LibrarySection GetLibrarySection()
        {
            // Returns null for graphics and compute effects. Only library sources expose a
            // section.
            if (this.analyzer.GetEffectType() == ShaderAnalyzer.EffectTypes.Library)
            {
                return this.analyzer.LibrarySection;
            }

            return null;
        }

        /// <summary>
        /// Get includes files in source
        /// </summary>
        /// <returns>Return list with includes</returns>
        public HashSet<IncludeLibrary> GetIncludes() => this.analyzer.Includes;

        /// <summary>
        /// Gets the effect technique (compiles and creates resources if it was not previously done) with the specified parameters.
        /// </summary>
        /// <param name="passName">Pass name</param>
        /// <param name="activeDirectives">Active directives</param>
        /// <returns>The effect technique</returns>
        public override EffectTechnique GetEffectTechnique(string passName, string[] activeDirectives)
        {
            // With a null or empty pass name the first declared pass is used. An unknown name
            // yields null, and null is returned without compiling.
            PassSection pass = this.SelectPass(passName);

            if (pass == null)
            {
                return null;
            }

            // Check directives, if there directives empty, collect manually the default directives from the used directives
            string[] activeDirectivesPass;
            // A null or empty list selects the first directive of every group, not of this pass
            // alone.
            if (activeDirectives == null || activeDirectives.Length == 0)
            {
                activeDirectivesPass = this.SetDefaultDirectivesActives();
            }
            else
            {
                // Directives the pass does not use, and blank entries, are dropped. Variants that
                // differ only in unused directives therefore share one cache entry.
                activeDirectivesPass = EffectHelper.CheckDirectives(pass.UsedDirectives, activeDirectives);
            }

            // Calculate hash of the current techinique (pass + directives)
            int hashCode = EffectHelper.GetPassAndDirectivesHashCode(pass.Name, activeDirectivesPass);

            // If the technique is already cached, return the technique
            if (this.techniquesCached.TryGetValue(hashCode, out EffectTechnique effectTechnique))
            {
                // On a cache hit nothing is preprocessed or compiled, and the same technique
                // instance is returned.
                return effectTechnique;
            }

            // The stopwatch only feeds the trace line written after a successful compile.
            Stopwatch sw = Stopwatch.StartNew();

            // Preprocess shader source (remove not used directives)
            PreprocessShader preprocessedShader = this.analyzer.Preprocess(pass.Name, activeDirectivesPass);

            // Compile shader passing the already preprocessed shader
            CompilationResult compilationResult = default(CompilationResult);
            // A compiler exception is only traced. compilationResult then stays default, and
            // whether that counts as an error depends on how HasErrors handles a default value.
            try
            {
                compilationResult = this.compiler.CompileShader(preprocessedShader, pass.EntryPoints, pass.CompilerParameters);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            // A failed compile is not cached, so the next call with the same pass and directives
            // compiles again.
            if (!compilationResult.HasErrors)
            {
                // Create all shader stages
                ShaderStateDescription shaderStateDescription = this.compiler.GetShaderStateDescription();

                // Only a effect as library doesn't have a ShaderStateDescription only methods.
                if (shaderStateDescription is GraphicsShaderStateDescription)
                {
                    // The input layout comes from the preprocessed source, so it reflects the
                    // active directives.
                    InputLayouts inputLayout = this.analyzer.GetInputLayout(pass.Name, preprocessedShader);
                    GraphicsResourceInfo[] resourcesInfo = this.analyzer.ResourceLayoutInfo;

                    GraphicsShaderStateDescription graphicsShaderStateDescription = shaderStateDescription as GraphicsShaderStateDescription;
                    graphicsShaderStateDescription.ShaderInputLayout = inputLayout;
                    // Resource binding names are attached only to graphics stages. Compute
                    // descriptions skip this step.
                    EffectHelper.AddedResourceBindingData(ref graphicsShaderStateDescription, ref resourcesInfo);
                }

                // Get resource layout (all resources with the stage and usage where they are required)
                ResourceLayout resourceLayout = this.GetResourceLayout(preprocessedShader.ResourceLayoutUsage);

                // Create the new technique
                effectTechnique = new EffectTechnique(
                    pass.Name,
                    activeDirectivesPass,
                    hashCode,
                    preprocessedShader.ResourceLayoutUsage,
                    shaderStateDescription,
                    resourceLayout,
                    pass.OverridedRenderLayerProperties,
                    pass.ThreadGroupSize);

                // Cache the technique
                this.techniquesCached.Add(hashCode, effectTechnique);

                // The elapsed time covers preprocessing, compilation and layout creation.
                Trace.WriteLine($"[{sw.ElapsedMilliseconds:0.00}ms] Shader compiled id: {this.Id} pass: {pass.Name} directives: {string.Join(",", activeDirectivesPass)}");

                return effectTechnique;
            }
            else
            {
                Trace.TraceWarning(compilationResult.Message);
                return null;
            }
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
            // An unknown pass name is reported as not required.
            var pass = this.analyzer.FindPass(passName);
            if (pass == null)
            {
                return false;
            }

            // A pass with no RequiredWith list is always required. Otherwise one matching active
            // directive is enough, and a null directive list gives false.
            if (pass.RequiredWith == null)
            {
                return true;
            }

            for (int j = 0; j < pass.RequiredWith.Length; j++)
            {
                var requiredWith = pass.RequiredWith[j];
                for (int i = 0; i < activeDirectives?.Length; i++)
                {
                    if (activeDirectives[i] == requiredWith)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <inheritdoc />
        protected override DirectivesGroup[] CollectDirectives()
        {
            if (this.directivesGroups == null)
            {
                // The groups are copied once and then reused, so later changes to the analyzer's
                // list are not seen.
                this.directivesGroups = this.analyzer.DirectivesGroups.ToArray();
            }

            return this.directivesGroups;
        }

        /// <summary>
        /// Set the default directives to all defined directives.
        /// </summary>
        /// <returns>Array with default directives activated (eg. USE_IBL)</returns>
        private string[] SetDefaultDirectivesActives()
        {
            if (this.directivesGroups == null)
            {
                this.CollectDirectives();
            }

            // One entry per group, using the group's first directive as its default. For groups
            // like [A, B] and [C], the result is [A, C].
            var activedDirectives = new string[this.directivesGroups.Length];
            for (int i = 0; i < this.directivesGroups.Length; i++)
            {
                var directive = this.directivesGroups[i];
                // Every group is assumed to have at least one directive. An empty group would
                // throw here.
                activedDirectives[i] = directive.Directives[0];
            }

            return activedDirectives;
        }

        /// <summary>
        /// Select the true pass to use (if not name is provided or is not valid, the first one is returned).
        /// </summary>
        /// <param name="passName">The name of the pass to use.</param>
        protected PassSection SelectPass(string passName)
        {
            // If pass is null or empty, first pass is used
            string passToUse = passName;
            if (string.IsNullOrEmpty(passName))
            {
                // PassesNames must contain at least one pass for a null or empty name to be
                // accepted.
                passToUse = this.analyzer.PassesNames[0];
            }

            return this.analyzer.FindPass(passToUse);
        }

        /// <inheritdoc />
        protected override void Destroy()
        {
            base.Destroy();
            // The analyzer is cleared after base.Destroy, so EffectType and GetIncludes cannot be
            // used after destruction.
            this.analyzer = null;
        }
    }
}
