using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Render settings read from the container by the camera draw contexts.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Whether the camera targets use multisampling.
        /// </summary>
        public bool MSSAEnable;

        /// <summary>
        /// The sample count used when multisampling is on.
        /// </summary>
        public TextureSampleCount MSAACount = TextureSampleCount.Count4;
    }
}
