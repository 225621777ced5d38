// Working replacement: 2-component uint vector for GPU data, written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct UInt2 : IEquatable<UInt2>
    {
        public uint X;
        public uint Y;

        public UInt2(uint x, uint y)
        {
            this.X = x;
            this.Y = y;
        }

        public bool Equals(UInt2 other) => this.X == other.X && this.Y == other.Y;

        public override bool Equals(object obj) => obj is UInt2 v && this.Equals(v);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y);

        public override string ToString() => $"X:{this.X} Y:{this.Y}";
    }
}
