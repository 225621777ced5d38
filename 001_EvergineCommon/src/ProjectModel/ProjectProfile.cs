using Evergine.Common.Graphics;

namespace Evergine.Common
{
    /// <summary>
    /// A build profile of the project.
    /// </summary>
    public class ProjectProfile
    {
        /// <summary>
        /// Gets or sets the profile name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the target platform.
        /// </summary>
        public PlatformType Platform { get; set; }

        /// <summary>
        /// Gets or sets the launcher type.
        /// </summary>
        public string LauncherType { get; set; }

        /// <summary>
        /// Gets or sets the graphics backend.
        /// </summary>
        public GraphicsBackend GraphicsBackend { get; set; }

        /// <summary>
        /// Gets or sets the additional effect technique combinations (directives).
        /// </summary>
        public string AdditionalEffectTechniqueCombinations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the effects are compiled.
        /// </summary>
        public bool CompileEffects { get; set; }

        /// <summary>
        /// Gets or sets the compression format of textures with alpha.
        /// </summary>
        public PixelFormat AlphaCompressionFormat { get; set; }

        /// <summary>
        /// Gets or sets the compression format of textures without alpha.
        /// </summary>
        public PixelFormat NonAlphaCompressionFormat { get; set; }
    }
}
