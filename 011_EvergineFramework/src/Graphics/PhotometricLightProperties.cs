/*
 * Holds color-temperature state for one light and, while temperature coloring is on, overwrites
 * that light's linear color field with a color built from the temperature. The color is refreshed
 * only when a setter runs; the constructor stores its defaults without applying them. Because the
 * field is written directly, Light.OnColorChanged is not raised.
 */
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    public class PhotometricLightProperties
    {
        private readonly Light light;
        private float temperature;
        private bool colorByTemperature;

        public bool ColorByTemperature
        {
            get => this.colorByTemperature;
            set
            {
                // Turning coloring off keeps whatever color the last refresh wrote.
                this.colorByTemperature = value;
                if (value)
                {
                    this.RefreshColorTemperature();
                }
            }
        }

        public float Temperature
        {
            get => this.temperature;
            set
            {
                // Always stored; applied to the light only while coloring is enabled.
                this.temperature = value;
                if (this.colorByTemperature)
                {
                    this.RefreshColorTemperature();
                }
            }
        }

        public PhotometricLightProperties(Light light, bool colorByTemperature = true, float temperature = 6500)
        {
            this.light = light;
            this.colorByTemperature = colorByTemperature;
            this.temperature = temperature;
        }

        private void RefreshColorTemperature()
        {
            this.light.color = new LinearColor(this.temperature);
        }
    }
}
