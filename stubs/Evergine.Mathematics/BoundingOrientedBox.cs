// Working replacement: oriented bounding box (Center, HalfExtent, Orientation), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BoundingOrientedBox : IEquatable<BoundingOrientedBox>
    {
        public Vector3 Center;
        public Vector3 HalfExtent;
        public Quaternion Orientation;

        public bool Equals(BoundingOrientedBox other) => this.Center == other.Center && this.HalfExtent == other.HalfExtent && this.Orientation == other.Orientation;

        public override bool Equals(object obj) => obj is BoundingOrientedBox b && this.Equals(b);

        public override int GetHashCode() => HashCode.Combine(this.Center, this.HalfExtent, this.Orientation);

        public override string ToString() => $"Center:{this.Center} HalfExtent:{this.HalfExtent} Orientation:{this.Orientation}";
    }
}
