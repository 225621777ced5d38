using System.Collections.Generic;
using Evergine.Common.Curves;
using Evergine.Common.Graphics;

namespace Evergine.Framework.XR.Passthrough
{
    /// <summary>
    /// Passthrough layer interface to allow the application to work with passthrough per platform.
    /// This class is to achieve grounding in the real world through passthrough.
    /// </summary>
    public abstract class XRPassthroughLayer : DisposableObject
    {
        /// <summary>
        /// Gets or sets the type of the passthrough feed.
        /// </summary>
        /// <value>
        /// The passthrough feed type.
        /// </value>
        public abstract XRProjectionSurfaceType ProjectionSurface { get; set; }

        /// <summary>
        /// Gets or sets the placement of this layer. This option only takes effect
        /// when the ApplicationSpace visibility option is chosen.
        /// Checkout CategorizedFrameRendering for more information.
        /// </summary>
        public abstract XROverlayType Placement { get; set; }

        /// <summary>
        /// Gets or sets the compositioning layer order. This option only takes effect
        /// when the ApplicationSpace visibility option is chosen.
        /// Checkout CategorizedFrameRendering for more information.
        /// </summary>
        public abstract int CompositionOrder { get; set; }

        /// <summary>
        /// Gets or sets the opacity percentage of the underlaying passthrough image (0 to 1).
        /// </summary>
        public abstract float Opacity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable edge rendering.
        /// </summary>
        public abstract bool EdgeRendering { get; set; }

        /// <summary>
        /// Gets or sets the color of the edge.
        /// </summary>
        /// <value>
        /// The color of the edge.
        /// </value>
        public abstract Color EdgeColor { get; set; }

        /// <summary>
        /// Gets or sets the color control used in passthrough.
        /// </summary>
        /// <value>
        /// The passthrough color.
        /// </value>
        public abstract XRPassthroughColorControlType ColorControl { get; set; }

        /// <summary>
        /// Gets or sets the passthrough color brightness. Valid values between [-1,1].
        /// </summary>
        /// <value>
        /// The brightness.
        /// </value>
        public abstract float Brightness { get; set; }

        /// <summary>
        /// Gets or sets the passthrough color contrast. Valid values between [-1,1].
        /// </summary>
        /// <value>
        /// The contrast.
        /// </value>
        public abstract float Contrast { get; set; }

        /// <summary>
        /// Gets or sets the passthrough color saturation. Valid values between [-1,1].
        /// </summary>
        /// <value>
        /// The saturation.
        /// </value>
        public abstract float Saturation { get; set; }

        /// <summary>
        /// Gets or sets color curve to transform passthrough values.
        /// </summary>
        /// <value>
        /// The color map mono to RGBA.
        /// </value>
        public abstract ColorCurve ColorMapMonoToRGBA { get; set; }

        /// <summary>
        /// Gets or sets float curve to transform passthrough values.
        /// </summary>
        /// <value>
        /// The color map mono to mono.
        /// </value>
        public abstract FloatCurve ColorMapMonoToMono { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        public abstract bool IsRunning { get; }

        /// <summary>
        /// Gets the surface meshes.
        /// </summary>
        public abstract IEnumerable<XRPassthroughSurfaceMesh> SurfaceMeshes { get; }

        /// <summary>
        /// Applies the updated layer style.
        /// </summary>
        public abstract void RefreshLayerStyle();

        /// <summary>
        /// Starts the passthrough layer.
        /// </summary>
        public abstract void StartPassthrough();

        /// <summary>
        /// Pauses the passthrough layer.
        /// </summary>
        public abstract void PausePassthrough();

        /// <summary>
        /// Adds the surface mesh.
        /// </summary>
        /// <param name="surfaceMesh">Surface mesh.</param>
        /// <returns>If the surface mesh was added.</returns>
        public abstract bool AddSurfaceMesh(XRPassthroughSurfaceMesh surfaceMesh);

        /// <summary>
        /// Removes the surface mesh.
        /// </summary>
        /// <param name="surfaceMesh">Surface mesh.</param>
        /// <returns>If the surface mesh was removed.</returns>
        public abstract bool RemoveSurfaceMesh(XRPassthroughSurfaceMesh surfaceMesh);
    }
}
