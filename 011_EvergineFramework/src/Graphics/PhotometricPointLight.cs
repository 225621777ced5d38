/*
 * Provides a point light whose strength is set as luminous power in lumens and scaled by a fixed
 * factor into the base Intensity. Its color can follow a color temperature through
 * PhotometricLightProperties. Color and Intensity are overridden only to change their editor
 * attributes. Temperature coloring is first applied when one of its setters runs, not at
 * construction.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    public class PhotometricPointLight : PointLight
    {
        private readonly PhotometricLightProperties photometricLightProperties;
        private const float Factor = 0.07957747f;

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

        [RenderProperty(CustomPropertyName = "Luminous Power (Lumen)")]
        public float LuminousPower
        {
            get => this.Intensity / Factor;
            // For example, 500 lumens stores an Intensity of 500·0.07957747 ≈ 39.79, and the
            // getter divides it back to 500.
            set => this.Intensity = value * Factor;
        }

        public PhotometricPointLight()
        {
            this.photometricLightProperties = new(this);
        }
    }
}
