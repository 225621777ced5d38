using Evergine.Mathematics;

namespace Evergine.Framework.Services
{
    /// <summary>
    /// The XR platform service of a device: it tracks the head and reports its gaze.
    /// </summary>
    public abstract class XRPlatform : Service
    {
        /// <summary>
        /// Gets the ray from the head along the user's view.
        /// </summary>
        public abstract Ray HeadGaze { get; }
    }
}
