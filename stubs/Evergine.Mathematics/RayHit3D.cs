// Working replacement: ray hit (Location, Normal, distance T), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RayHit3D : IEquatable<RayHit3D>
    {
        public Vector3 Location;
        public Vector3 Normal;
        public float T;

        public bool Equals(RayHit3D other) => this.Location == other.Location && this.Normal == other.Normal && this.T == other.T;

        public override bool Equals(object obj) => obj is RayHit3D r && this.Equals(r);

        public override int GetHashCode() => HashCode.Combine(this.Location, this.Normal, this.T);

        public override string ToString() => $"Location:{this.Location} Normal:{this.Normal} T:{this.T}";
    }
}
