// Working replacement: ray (Position, Direction), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Ray : IEquatable<Ray>
    {
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            this.Position = position;
            this.Direction = direction;
        }

        public Vector3 GetPoint(float distance) => this.Position + (this.Direction * distance);

        // Distance along the ray to the plane, or null when parallel or behind.
        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(this.Direction, plane.Normal);
            if (MathF.Abs(den) < 1e-6f)
            {
                return null;
            }

            float t = -(Vector3.Dot(plane.Normal, this.Position) + plane.D) / den;
            return t < 0f ? (float?)null : t;
        }

        public bool Equals(Ray other) => this.Position == other.Position && this.Direction == other.Direction;

        public override bool Equals(object obj) => obj is Ray r && this.Equals(r);

        public override int GetHashCode() => HashCode.Combine(this.Position, this.Direction);

        public override string ToString() => $"Position:{this.Position} Direction:{this.Direction}";
    }
}
