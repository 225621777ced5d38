// Working replacement: bounding sphere (Center, Radius), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            this.Center = center;
            this.Radius = radius;
        }

        public bool Equals(BoundingSphere other) => this.Center == other.Center && this.Radius == other.Radius;

        public override bool Equals(object obj) => obj is BoundingSphere s && this.Equals(s);

        public override int GetHashCode() => HashCode.Combine(this.Center, this.Radius);

        public override string ToString() => $"Center:{this.Center} Radius:{this.Radius}";
    }
}
