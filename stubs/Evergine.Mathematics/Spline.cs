// Working replacement: spline segment given by four points A, B, C, D, written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Spline : IEquatable<Spline>
    {
        public Vector3 A;
        public Vector3 B;
        public Vector3 C;
        public Vector3 D;

        public Spline(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            this.A = a;
            this.B = b;
            this.C = c;
            this.D = d;
        }

        public bool Equals(Spline other) => this.A == other.A && this.B == other.B && this.C == other.C && this.D == other.D;

        public override bool Equals(object obj) => obj is Spline s && this.Equals(s);

        public override int GetHashCode() => HashCode.Combine(this.A, this.B, this.C, this.D);

        public override string ToString() => $"A:{this.A} B:{this.B} C:{this.C} D:{this.D}";
    }
}
