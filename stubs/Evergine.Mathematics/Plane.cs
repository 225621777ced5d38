// Working replacement: plane Normal·p + D = 0, written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Plane : IEquatable<Plane>
    {
        public Vector3 Normal;
        public float D;

        internal Plane(float a, float b, float c, float d)
        {
            this.Normal = new Vector3(a, b, c);
            this.D = d;
        }

        // Plane through three points; normal = (p2 - p1) x (p3 - p1).
        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            this.Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            this.D = -Vector3.Dot(this.Normal, point1);
        }

        internal void Normalize()
        {
            float l = this.Normal.Length();
            if (l > 0f)
            {
                this.Normal /= l;
                this.D /= l;
            }
        }

        // Signed distance: positive on the side the normal points to.
        public float PointDistance(ref Vector3 point) => Vector3.Dot(this.Normal, point) + this.D;

        public bool Equals(Plane other) => this.Normal == other.Normal && this.D == other.D;

        public override bool Equals(object obj) => obj is Plane p && this.Equals(p);

        public override int GetHashCode() => HashCode.Combine(this.Normal, this.D);

        public override string ToString() => $"Normal:{this.Normal} D:{this.D}";
    }
}
