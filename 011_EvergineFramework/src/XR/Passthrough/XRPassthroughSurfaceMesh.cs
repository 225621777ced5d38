using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.Passthrough
{
    /// <summary>
    /// Mesh instance.
    /// </summary>
    public abstract class XRPassthroughSurfaceMesh : DisposableObject
    {
        /// <summary>
        /// Gets the mesh set.
        /// </summary>
        /// <value>
        /// The mesh set.
        /// </value>
        public abstract Mesh Mesh { get; }

        /// <summary>
        /// Gets or sets the tracking space to world.
        /// </summary>
        /// <value>
        /// The transform.
        /// </value>
        public abstract Matrix4x4 WorldToTrackingSpace { get; set; }

        /// <summary>
        /// Gets the layer.
        /// </summary>
        public abstract XRPassthroughLayer PassthroughLayer { get; }
    }
}
