using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Effect technique data.
    /// </summary>
    public class EffectTechnique
    {
        /// <summary>
        /// The pass name.
        /// </summary>
        public readonly string Pass;

        /// <summary>
        /// The active directives.
        /// </summary>
        public readonly string[] ActiveDirectives;

        /// <summary>
        /// The active directives hashcode.
        /// </summary>
        public readonly int ActiveDirectivesHashCode;

        /// <summary>
        /// The utilized graphics resources.
        /// </summary>
        public readonly GraphicsResourceUsage[] GraphicsResourcesUsage;

        /// <summary>
        /// The shader state description.
        /// </summary>
        public readonly ShaderStateDescription ShaderStateDescription;

        /// <summary>
        /// The resource layout of the technique
        /// </summary>
        public readonly ResourceLayout ResourceLayout;

        /// <summary>
        /// The overrided render layer properties.
        /// </summary>
        public readonly OverridedRenderLayerProperty[] OverrideRenderLayerProperties;

        /// <summary>
        /// The compute shader thread group.
        /// </summary>
        public readonly uint[] ThreadGroupSize;

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectTechnique"/> class.
        /// </summary>
        /// <param name="pass">The pass name.</param>
        /// <param name="activeDirectives">The active directives.</param>
        /// <param name="hashcode">The hashcode of the combination.</param>
        /// <param name="graphicsResourcesUsage">The utilized graphics resources.</param>
        /// <param name="shaderStateDescription">The shader state description.</param>
        /// <param name="resourceLayout">The resource layout of the technique.</param>
        /// <param name="overrideRenderLayerProperties">The overrided render layer properties.</param>
        /// <param name="threadGroupSize">The compute shader thread group.</param>
        public EffectTechnique(
            string pass,
            string[] activeDirectives,
            int hashcode,
            GraphicsResourceUsage[] graphicsResourcesUsage,
            ShaderStateDescription shaderStateDescription,
            ResourceLayout resourceLayout,
            OverridedRenderLayerProperty[] overrideRenderLayerProperties,
            uint[] threadGroupSize)
        {
            // All array arguments are stored by reference, so later changes by the caller show
            // through this technique.
            this.Pass = pass;
            this.ActiveDirectives = activeDirectives;
            // The hash is taken as given and is not recomputed from pass and directives, so
            // callers must pass the value for this same combination.
            this.ActiveDirectivesHashCode = hashcode;
            this.GraphicsResourcesUsage = graphicsResourcesUsage;
            this.ShaderStateDescription = shaderStateDescription;
            this.ResourceLayout = resourceLayout;
            this.OverrideRenderLayerProperties = overrideRenderLayerProperties;
            // Only compute techniques are expected to carry a thread group size; it may be null
            // otherwise.
            this.ThreadGroupSize = threadGroupSize;
        }
    }
}
