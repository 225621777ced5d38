using Evergine.Mathematics;

namespace Evergine.Framework.XR.FeaturePoints
{
    /// <summary>
    /// Gets feature points for the scene.
    /// </summary>
    public abstract class XRFeaturePoints : DisposableObject
    {
        /// <summary>
        /// Gets or sets the feature points.
        /// </summary>
        public Vector4[] Points { get; set; }

        /// <summary>
        /// Nothing is owned here. Points is a plain settable array and may be null.
        /// </summary>
        protected override void Destroy()
        {
        }
    }
}
