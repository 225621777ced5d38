using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// Stage values of a resource usage.
    /// </summary>
    public static class ResourceUsageStages
    {
        /// <summary>
        /// No shader stage uses the resource.
        /// </summary>
        public const ShaderStages None = ShaderStages.Undefined;
    }
}
