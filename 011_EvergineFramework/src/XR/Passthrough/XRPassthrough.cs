using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.Passthrough
{
    /// <summary>
    /// Stereo compositing interface to allow the application to work with passthrough per platform.
    /// This class is to achieve grounding in the real world through passthrough.
    /// </summary>
    public abstract class XRPassthrough : DisposableObject
    {
        /// <summary>
        /// Gets a value indicating whether the current hardware supports passthrough colors.
        /// </summary>
        public abstract bool IsColorSupported { get; }

        /// <summary>
        /// Gets a value indicating whether the current hardware supports surface mesh.
        /// </summary>
        public abstract bool IsSurfaceMeshSupported { get; }

        /// <summary>
        /// Creates the passthrough layer. This function on creation will guarantee that the hardware
        /// are ready to be enabled on demand.
        /// </summary>
        /// <returns>Passthrough layer instance.</returns>
        public abstract XRPassthroughLayer CreatePassthroughLayer();

        /// <summary>
        /// Starts the passthrough mode and enable the camera feed.
        /// </summary>
        public abstract void StartPassthrough();

        /// <summary>
        /// Pauses the passthrough mode and disable the camera feed.
        /// </summary>
        public abstract void PausePassthrough();

        /// <summary>
        /// Creates the surface mesh.
        /// </summary>
        /// <param name="surfaceMesh">Surface mesh.</param>
        /// <param name="worldToTrackingSpace">World to tracking space transform</param>
        /// <returns>Surface mesh.</returns>
        public abstract XRPassthroughSurfaceMesh CreateSurfaceMesh(Mesh surfaceMesh, Matrix4x4 worldToTrackingSpace);
    }
}
