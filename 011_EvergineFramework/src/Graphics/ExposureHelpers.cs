using System;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Photometric exposure formulas (ISO 100 exposure values, 12.5 reflected-light calibration).
    /// </summary>
    public static class ExposureHelpers
    {
        /// <summary>
        /// Gets the EV100 that meters an average scene luminance (cd/m2).
        /// </summary>
        public static float EV100FromLuminance(float luminance) => (float)Math.Log(luminance * 100.0 / 12.5, 2);

        /// <summary>
        /// Gets the exposure factor for an EV100: the inverse of the luminance that saturates the
        /// sensor (1.2 * 2^EV100).
        /// </summary>
        public static float Exposure(float ev100) => (float)(1.0 / (1.2 * Math.Pow(2.0, ev100)));
    }
}
