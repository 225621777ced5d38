/*
 * Provides a spot light that keeps its own luminous power field and derives the base Intensity
 * from it in one of two modes. When the spot is not focused, Intensity is the power divided by π.
 * When it is focused, Intensity is the power divided by 2π(1−cos), a cone solid angle whose cosine
 * comes from the base ScaleOffset. Setting LuminousPower, changing IsFocusedSpot or loading the
 * light recomputes Intensity. Setting Intensity directly works backward to the power instead. The
 * base constructor's Intensity = 1 runs this override, so luminousPower starts at π, and OnLoaded
 * turns it back into an Intensity of 1.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    public class PhotometricSpotLight : SpotLight
    {
        private readonly PhotometricLightProperties photometricLightProperties;
        private const float PiInv = 1 / MathHelper.Pi;

        private bool isFocusedSpot;
        private float luminousPower;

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
        public override Common.Graphics.Color Color
        {
            get => base.Color;
            set => base.Color = value;
        }

        [DontRenderProperty]
        public override float Intensity
        {
            get => base.Intensity;
            set
            {
                // Stores the intensity first, then back-computes the power with the same
                // mode-dependent formula that RefreshIntensity inverts.
                base.Intensity = value;

                if (this.isFocusedSpot)
                {
                    Vector2 scaleOffset = this.ScaleOffset;
                    float heightMapNormalized = -scaleOffset.Y / scaleOffset.X;

                    float cos = (float)Math.Sqrt((1f + heightMapNormalized) * .5f);

                    this.luminousPower = value * (2 * MathHelper.Pi * (1 - cos));
                }
                else
                {
                    // Dividing by PiInv multiplies by π; for example, an Intensity of 2 gives ≈
                    // 6.283 lumens.
                    this.luminousPower = value / PiInv;
                }
            }
        }

        public bool IsFocusedSpot
        {
            get => this.isFocusedSpot;
            set
            {
                if (this.isFocusedSpot != value)
                {
                    this.isFocusedSpot = value;
                    // A change of mode keeps the stored power and recomputes Intensity.
                    this.RefreshIntensity();
                }
            }
        }

        [RenderProperty(CustomPropertyName = "Luminous Power (Lumen)")]
        public float LuminousPower
        {
            get => this.luminousPower;
            set
            {
                this.luminousPower = value;
                this.RefreshIntensity();
            }
        }

        public PhotometricSpotLight()
        {
            this.photometricLightProperties = new(this);
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Recomputes Intensity once the base load has finished.
            this.RefreshIntensity();
        }

        private void RefreshIntensity()
        {
            if (this.isFocusedSpot)
            {
                Vector2 scaleOffset = this.ScaleOffset;

                // L - Height 1.0f
                float heightMapNormalized = -scaleOffset.Y / scaleOffset.X;

                // Example: with −Y/X = 0.5, cos = √0.75 ≈ 0.866 and the solid angle is 2π·0.134 ≈
                // 0.842, so 1000 lumens gives an Intensity of ≈ 1188.
                var cos = (float)Math.Sqrt((1f + heightMapNormalized) * .5f);

                // Assigns base.Intensity so that this class's Intensity setter does not recompute
                // the power being applied.
                base.Intensity = this.luminousPower / (2 * MathHelper.Pi * (1 - cos));
            }
            else
            {
                base.Intensity = this.luminousPower * PiInv;
            }
        }
    }
}
