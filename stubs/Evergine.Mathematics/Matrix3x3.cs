// Working replacement: 3x3 float matrix (M11..M33), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix3x3 : IEquatable<Matrix3x3>
    {
        public float M11, M12, M13;
        public float M21, M22, M23;
        public float M31, M32, M33;

        public Matrix3x3(
            float m11, float m12, float m13,
            float m21, float m22, float m23,
            float m31, float m32, float m33)
        {
            this.M11 = m11; this.M12 = m12; this.M13 = m13;
            this.M21 = m21; this.M22 = m22; this.M23 = m23;
            this.M31 = m31; this.M32 = m32; this.M33 = m33;
        }

        public bool Equals(Matrix3x3 o)
            => this.M11 == o.M11 && this.M12 == o.M12 && this.M13 == o.M13
            && this.M21 == o.M21 && this.M22 == o.M22 && this.M23 == o.M23
            && this.M31 == o.M31 && this.M32 == o.M32 && this.M33 == o.M33;

        public override bool Equals(object obj) => obj is Matrix3x3 m && this.Equals(m);

        public override int GetHashCode()
            => HashCode.Combine(HashCode.Combine(this.M11, this.M12, this.M13), HashCode.Combine(this.M21, this.M22, this.M23), HashCode.Combine(this.M31, this.M32, this.M33));

        public override string ToString() => $"[{this.M11} {this.M12} {this.M13}] [{this.M21} {this.M22} {this.M23}] [{this.M31} {this.M32} {this.M33}]";
    }
}
