// Working replacement: 3-component uint vector for GPU data, written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct UInt3 : IEquatable<UInt3>
    {
        public uint X;
        public uint Y;
        public uint Z;

        public bool Equals(UInt3 other) => this.X == other.X && this.Y == other.Y && this.Z == other.Z;

        public override bool Equals(object obj) => obj is UInt3 v && this.Equals(v);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Z);

        public override string ToString() => $"X:{this.X} Y:{this.Y} Z:{this.Z}";
    }
}
