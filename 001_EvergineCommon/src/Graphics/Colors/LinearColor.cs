using System;
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A colour in linear space, one float per channel.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct LinearColor : IEquatable<LinearColor>
    {
        [FieldOffset(0)]
        public float R;
        [FieldOffset(4)]
        public float G;
        [FieldOffset(8)]
        public float B;
        [FieldOffset(12)]
        public float A;

        /// <summary>
        /// The RGB channels as a vector (shares memory with R, G, B).
        /// </summary>
        [FieldOffset(0)]
        public Vector3 AsVector3;

        /// <summary>
        /// The RGBA channels as a vector (shares memory with R, G, B, A).
        /// </summary>
        [FieldOffset(0)]
        public Vector4 AsVector4;

        public LinearColor(float r, float g, float b, float a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        /// <summary>
        /// Initializes a linear colour from a gamma-space <see cref="Color"/>. Alpha is not converted.
        /// </summary>
        public LinearColor(ref Color color)
        {
            this.R = ColorSpace.GammaToLinear(color.R / 255f);
            this.G = ColorSpace.GammaToLinear(color.G / 255f);
            this.B = ColorSpace.GammaToLinear(color.B / 255f);
            this.A = color.A / 255f;
        }

        public LinearColor(Color color)
            : this(ref color)
        {
        }

        /// <summary>
        /// Initializes the colour of a black body at the given temperature in Kelvin
        /// (valid from 1000K to 40000K), opaque.
        /// </summary>
        public LinearColor(float temperature)
        {
            var t = Math.Max(1000f, Math.Min(40000f, temperature)) / 100f;
            double r, g, b;

            if (t <= 66)
            {
                r = 255;
                g = (99.4708025861 * Math.Log(t)) - 161.1195681661;
            }
            else
            {
                r = 329.698727446 * Math.Pow(t - 60, -0.1332047592);
                g = 288.1221695283 * Math.Pow(t - 60, -0.0755148492);
            }

            if (t >= 66)
            {
                b = 255;
            }
            else if (t <= 19)
            {
                b = 0;
            }
            else
            {
                b = (138.5177312231 * Math.Log(t - 10)) - 305.0447927307;
            }

            this.R = ColorSpace.GammaToLinear(Clamp01((float)(r / 255)));
            this.G = ColorSpace.GammaToLinear(Clamp01((float)(g / 255)));
            this.B = ColorSpace.GammaToLinear(Clamp01((float)(b / 255)));
            this.A = 1f;
        }

        public Color ToColor()
        {
            return new Color(ColorSpace.LinearToGamma(this.R), ColorSpace.LinearToGamma(this.G), ColorSpace.LinearToGamma(this.B), this.A);
        }

        public GammaColor ToGamma()
        {
            return new GammaColor(ColorSpace.LinearToGamma(this.R), ColorSpace.LinearToGamma(this.G), ColorSpace.LinearToGamma(this.B), this.A);
        }

        public static bool operator ==(LinearColor a, LinearColor b) => a.Equals(b);

        public static bool operator !=(LinearColor a, LinearColor b) => !a.Equals(b);

        public bool Equals(LinearColor other) => this.R == other.R && this.G == other.G && this.B == other.B && this.A == other.A;

        public override bool Equals(object obj) => obj is LinearColor other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.R, this.G, this.B, this.A);

        public override string ToString() => $"R:{this.R} G:{this.G} B:{this.B} A:{this.A}";

        private static float Clamp01(float value) => value < 0 ? 0 : (value > 1 ? 1 : value);
    }

    /// <summary>
    /// A colour in gamma (sRGB) space, one float per channel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GammaColor
    {
        public float R;
        public float G;
        public float B;
        public float A;

        /// <summary>
        /// Gets the RGBA channels as a vector.
        /// </summary>
        public Vector4 AsVector4 => new Vector4(this.R, this.G, this.B, this.A);

        public GammaColor(float r, float g, float b, float a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        public void ToLinear(ref LinearColor linear)
        {
            linear.R = ColorSpace.GammaToLinear(this.R);
            linear.G = ColorSpace.GammaToLinear(this.G);
            linear.B = ColorSpace.GammaToLinear(this.B);
            linear.A = this.A;
        }

        public LinearColor ToLinear()
        {
            var linear = default(LinearColor);
            this.ToLinear(ref linear);
            return linear;
        }
    }

    /// <summary>
    /// sRGB transfer functions for one channel in [0, 1].
    /// </summary>
    internal static class ColorSpace
    {
        public static float GammaToLinear(float value)
        {
            return value <= 0.04045f ? value / 12.92f : (float)Math.Pow((value + 0.055f) / 1.055f, 2.4);
        }

        public static float LinearToGamma(float value)
        {
            return value <= 0.0031308f ? value * 12.92f : (float)((1.055 * Math.Pow(value, 1 / 2.4)) - 0.055);
        }
    }
}
