// Working replacement: ray segment from Origin to Terminus, written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RayStep : IEquatable<RayStep>
    {
        public Vector3 Origin;
        public Vector3 Terminus;

        public RayStep(Vector3 origin, Vector3 terminus)
        {
            this.Origin = origin;
            this.Terminus = terminus;
        }

        public bool Equals(RayStep other) => this.Origin == other.Origin && this.Terminus == other.Terminus;

        public override bool Equals(object obj) => obj is RayStep r && this.Equals(r);

        public override int GetHashCode() => HashCode.Combine(this.Origin, this.Terminus);

        public override string ToString() => $"Origin:{this.Origin} Terminus:{this.Terminus}";
    }
}
