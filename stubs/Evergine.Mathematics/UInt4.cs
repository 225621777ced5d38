// Working replacement: 4-component uint vector for GPU data, written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct UInt4 : IEquatable<UInt4>
    {
        public uint X;
        public uint Y;
        public uint Z;
        public uint W;

        public UInt4(uint x, uint y, uint z, uint w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        public bool Equals(UInt4 other) => this.X == other.X && this.Y == other.Y && this.Z == other.Z && this.W == other.W;

        public override bool Equals(object obj) => obj is UInt4 v && this.Equals(v);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Z, this.W);

        public override string ToString() => $"X:{this.X} Y:{this.Y} Z:{this.Z} W:{this.W}";
    }
}
