// Working replacement: 4-component byte vector for GPU data, written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Byte4 : IEquatable<Byte4>
    {
        public byte X;
        public byte Y;
        public byte Z;
        public byte W;

        public bool Equals(Byte4 other) => this.X == other.X && this.Y == other.Y && this.Z == other.Z && this.W == other.W;

        public override bool Equals(object obj) => obj is Byte4 v && this.Equals(v);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Z, this.W);

        public override string ToString() => $"X:{this.X} Y:{this.Y} Z:{this.Z} W:{this.W}";
    }
}
