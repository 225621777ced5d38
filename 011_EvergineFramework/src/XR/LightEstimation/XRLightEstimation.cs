/*
 * Abstract base holding XR light-estimation values (mode, color correction, intensities, main
 * light direction, environment probe) for platform subclasses to fill.
 */
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.LightEstimation
{
    public abstract class XRLightEstimation : DisposableObject
    {
        /// <summary>
        /// Disabled is the first member, so a new instance's Mode is Disabled.
        /// </summary>
        public enum Modes
        {
            Disabled,
            AmbientIntensity,
            HDREnvironment
        }

        public Modes Mode { get; set; }

        public Vector3 ColorCorrection { get; set; }

        public float PixelIntensity { get; set; }

        public Vector3 MainLightDirection { get; set; }

        public float MainLightIntensity { get; set; }

        public ReflectionProbe EnvironmentProbe { get; }

        protected override void Destroy()
        {
        }
    }
}
