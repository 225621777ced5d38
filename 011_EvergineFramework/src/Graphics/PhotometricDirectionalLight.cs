/*
 * Provides a directional light whose strength is set as illuminance in lux, and whose color can be
 * derived from a color temperature through PhotometricLightProperties. Illuminance is the base
 * Intensity with no conversion. Color and Intensity are overridden only to change their editor
 * attributes. Temperature coloring is on by default but is first applied when ColorByTemperature
 * or Temperature is set; until then the color stays the base white.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    public class PhotometricDirectionalLight : DirectionalLight
    {
        private readonly PhotometricLightProperties photometricLightProperties;

        [RenderProperty(Tag = 1)]
        public bool ColorByTemperature
        {
            get => this.photometricLightProperties.ColorByTemperature;
            set => this.photometricLightProperties.ColorByTemperature = value;
        }

        [RenderProperty(AttachToValue = true, AttachToTag = 1)]
        public float Temperature
        {
            get => this.photometricLightProperties.Temperature;
            set => this.photometricLightProperties.Temperature = value;
        }

        [RenderProperty(CustomPropertyName = "Illuminance (Lux)")]
        public float Illuminance
        {
            // One-to-one with Intensity; for example, 100000 lux is stored as an Intensity of
            // 100000.
            get => this.Intensity;
            set => this.Intensity = value;
        }

        [RenderProperty(AttachToValue = false, AttachToTag = 1)]
        public override Color Color
        {
            get => base.Color;
            set => base.Color = value;
        }

        [DontRenderProperty]
        public override float Intensity
        {
            get => base.Intensity;
            set => base.Intensity = value;
        }

        public PhotometricDirectionalLight()
        {
            // Uses the defaults: temperature coloring on at 6500, not yet applied to the color.
            this.photometricLightProperties = new(this);
        }
    }
}
