/*
 * Stores a colour as four bytes and converts it to and from a packed 32-bit value, hex codes,
 * vectors and float channels. Every numeric entry point ends in the byte constructor: ints are
 * clamped to 0–255, floats are scaled by 255, rounded and clamped, and strings go through FromHex.
 * Equality and hashing both use PackedValue, so two colours are equal exactly when all four bytes
 * match.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A 32-bit colour in gamma space, one byte per channel, laid out R, G, B, A
    /// (the packed value keeps R in its lowest byte).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Color : IEquatable<Color>
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public static readonly Color Black = new Color(0, 0, 0, 255);
        public static readonly Color White = new Color(255, 255, 255, 255);
        public static readonly Color Red = new Color(255, 0, 0, 255);
        public static readonly Color Green = new Color(0, 128, 0, 255);
        public static readonly Color Blue = new Color(0, 0, 255, 255);
        public static readonly Color Yellow = new Color(255, 255, 0, 255);
        public static readonly Color Orange = new Color(255, 165, 0, 255);
        public static readonly Color LightCoral = new Color(240, 128, 128, 255);
        public static readonly Color DarkBlue = new Color(0, 0, 139, 255);

        /// <summary>
        /// Unpacks R from bits 0–7 up to A from bits 24–31, the inverse of PackedValue; for example
        /// 0xFF0000FF gives R 255, G 0, B 0, A 255, an opaque red.
        /// </summary>
        public Color(uint packedValue)
        {
            this.R = (byte)(packedValue & 0xFF);
            this.G = (byte)((packedValue >> 8) & 0xFF);
            this.B = (byte)((packedValue >> 16) & 0xFF);
            this.A = (byte)((packedValue >> 24) & 0xFF);
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            this.R = r;
            this.G = g;
            this.B = b;
            this.A = a;
        }

        /// <summary>
        /// The cast keeps the call on the byte constructor, so the channels are stored as given
        /// with no clamping step.
        /// </summary>
        public Color(byte r, byte g, byte b)
            : this(r, g, b, (byte)255)
        {
        }

        /// <summary>
        /// Out-of-range ints saturate instead of wrapping, so 300 becomes 255 and -5 becomes 0.
        /// </summary>
        public Color(int r, int g, int b, int a)
            : this(ClampToByte(r), ClampToByte(g), ClampToByte(b), ClampToByte(a))
        {
        }

        /// <summary>
        /// Floats are expected in 0 to 1; each is multiplied by 255 and rounded to even at
        /// midpoints, so 0.5 gives 127.5 and then 128, and 1.2 saturates to 255.
        /// </summary>
        public Color(float r, float g, float b, float a)
            : this(FloatToByte(r), FloatToByte(g), FloatToByte(b), FloatToByte(a))
        {
        }

        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        /// <summary>
        /// Initializes a colour from a hex code, as <see cref="FromHex(string)"/> reads it.
        /// </summary>
        public Color(string hexColor)
        {
            this = FromHex(hexColor);
        }

        public uint PackedValue
        {
            get => (uint)(this.R | (this.G << 8) | (this.B << 16) | (this.A << 24));
            set => this = new Color(value);
        }

        /// <summary>
        /// Gets the colour packed in one 32-bit value (see <see cref="PackedValue"/>).
        /// </summary>
        public uint ToInt() => this.PackedValue;

        /// <summary>
        /// Reads "RRGGBB" or "RRGGBBAA", with or without a leading '#'. Six digits give an opaque colour.
        /// </summary>
        public static Color FromHex(string hexColor)
        {
            if (hexColor == null)
            {
                throw new ArgumentNullException(nameof(hexColor));
            }

            // Surrounding whitespace and one leading '#' are ignored before the length check.
            var hex = hexColor.Trim();
            if (hex.StartsWith("#", StringComparison.Ordinal))
            {
                hex = hex.Substring(1);
            }

            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new FormatException($"'{hexColor}' is not a RRGGBB or RRGGBBAA colour code");
            }

            // AllowHexSpecifier accepts only hex digits, so a "0x" prefix or a sign fails here
            // with a FormatException.
            if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
            {
                throw new FormatException($"'{hexColor}' is not a hexadecimal colour code");
            }

            // A six-digit code is shifted up one byte and given an alpha of FF, so every code
            // reaches the split below as RRGGBBAA; for example "#FF8000" becomes 0xFF8000FF,
            // giving R 255, G 128, B 0, A 255.
            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }

            // Hex text puts R in the highest byte, the opposite of PackedValue, so the parsed
            // number is split byte by byte instead of being passed to the packed constructor.
            return new Color((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        /// <summary>
        /// Writes the colour as "#RRGGBBAA", which <see cref="FromHex(string)"/> reads back.
        /// </summary>
        public string ToHexColorCode()
        {
            return $"#{this.R:X2}{this.G:X2}{this.B:X2}{this.A:X2}";
        }

        public static Color FromVector3(Vector3 vector)
        {
            return new Color(vector.X, vector.Y, vector.Z, 1f);
        }

        public static Color FromVector3(ref Vector3 vector)
        {
            return new Color(vector.X, vector.Y, vector.Z, 1f);
        }

        /// <summary>
        /// Alpha is dropped here, and FromVector3 rebuilds a colour as opaque.
        /// </summary>
        public Vector3 ToVector3()
        {
            return new Vector3(this.R / 255f, this.G / 255f, this.B / 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(this.R / 255f, this.G / 255f, this.B / 255f, this.A / 255f);
        }

        public System.Numerics.Vector4 ToNumericsVector4()
        {
            return new System.Numerics.Vector4(this.R / 255f, this.G / 255f, this.B / 255f, this.A / 255f);
        }

        public static Color Lerp(Color value1, Color value2, float amount)
        {
            return Lerp(ref value1, ref value2, amount);
        }

        public static Color Lerp(ref Color value1, ref Color value2, float amount)
        {
            return new Color(
                LerpByte(value1.R, value2.R, amount),
                LerpByte(value1.G, value2.G, amount),
                LerpByte(value1.B, value2.B, amount),
                LerpByte(value1.A, value2.A, amount));
        }

        public static bool operator ==(Color a, Color b) => a.PackedValue == b.PackedValue;

        public static bool operator !=(Color a, Color b) => a.PackedValue != b.PackedValue;

        public bool Equals(Color other) => this.PackedValue == other.PackedValue;

        public override bool Equals(object obj) => obj is Color other && this.Equals(other);

        /// <summary>
        /// The packed value is itself the hash, so distinct colours never share a hash code.
        /// </summary>
        public override int GetHashCode() => (int)this.PackedValue;

        public override string ToString()
        {
            return $"R:{this.R} G:{this.G} B:{this.B} A:{this.A}";
        }

        /// <summary>
        /// Interpolates in int space and rounds to even, so 0 to 255 at 0.5 gives 127.5 and then
        /// 128; amounts outside 0 to 1 extrapolate and the clamp saturates the result.
        /// </summary>
        private static byte LerpByte(byte a, byte b, float amount)
        {
            return ClampToByte((int)Math.Round(a + ((b - a) * amount)));
        }

        private static byte FloatToByte(float value)
        {
            return ClampToByte((int)Math.Round(value * 255f));
        }

        private static byte ClampToByte(int value)
        {
            return (byte)(value < 0 ? 0 : (value > 255 ? 255 : value));
        }
    }
}
