using Evergine.Common;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Profile base class
    /// </summary>
    public abstract class AssetProfile
    {
        /// <summary>
        /// The default profile name
        /// </summary>
        public static readonly string DefaultName = "default";

        /// <summary>
        /// The name of this profile
        /// </summary>
        [Evergine.Common.Attributes.DontRenderProperty]
        public string Name;

        /// <summary>
        /// Gets or sets a value indicating whether or not [exclude asset].
        /// </summary>
        /// <value>
        /// <c>true</c> if [exclude asset]; otherwise, <c>false</c>.
        /// </value>
        public bool ExcludeAsset { get; set; }

        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        /// <value>
        /// The platform.
        /// </value>
        [Evergine.Common.Attributes.DontRenderProperty]
        public PlatformType Platform { get; set; }
    }
}
