// Working replacement: axis-aligned bounding box (Min, Max), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            this.Min = min;
            this.Max = max;
        }

        public Vector3 Center => (this.Min + this.Max) * 0.5f;

        public Vector3 HalfExtent => (this.Max - this.Min) * 0.5f;

        public void GetCorners(Vector3[] corners)
        {
            corners[0] = new Vector3(this.Min.X, this.Max.Y, this.Max.Z);
            corners[1] = new Vector3(this.Max.X, this.Max.Y, this.Max.Z);
            corners[2] = new Vector3(this.Max.X, this.Min.Y, this.Max.Z);
            corners[3] = new Vector3(this.Min.X, this.Min.Y, this.Max.Z);
            corners[4] = new Vector3(this.Min.X, this.Max.Y, this.Min.Z);
            corners[5] = new Vector3(this.Max.X, this.Max.Y, this.Min.Z);
            corners[6] = new Vector3(this.Max.X, this.Min.Y, this.Min.Z);
            corners[7] = new Vector3(this.Min.X, this.Min.Y, this.Min.Z);
        }

        // Box around the eight transformed corners.
        public void Transform(Matrix4x4 matrix) => this = Transform(this, matrix);

        public void Transform(ref Matrix4x4 matrix) => this = Transform(this, matrix);

        public static BoundingBox Transform(BoundingBox box, Matrix4x4 m)
        {
            Vector3 center = Vector3.Transform(box.Center, m);
            Vector3 h = box.HalfExtent;
            Vector3 extent = new Vector3(
                (MathF.Abs(m.M11) * h.X) + (MathF.Abs(m.M21) * h.Y) + (MathF.Abs(m.M31) * h.Z),
                (MathF.Abs(m.M12) * h.X) + (MathF.Abs(m.M22) * h.Y) + (MathF.Abs(m.M32) * h.Z),
                (MathF.Abs(m.M13) * h.X) + (MathF.Abs(m.M23) * h.Y) + (MathF.Abs(m.M33) * h.Z));
            return new BoundingBox(center - extent, center + extent);
        }

        public static BoundingBox CreateMerged(BoundingBox a, BoundingBox b)
            => new BoundingBox(Vector3.Min(a.Min, b.Min), Vector3.Max(a.Max, b.Max));

        public ContainmentType Contains(Vector3 point)
        {
            if (point.X < this.Min.X || point.X > this.Max.X || point.Y < this.Min.Y || point.Y > this.Max.Y || point.Z < this.Min.Z || point.Z > this.Max.Z)
            {
                return ContainmentType.Disjoint;
            }

            return ContainmentType.Contains;
        }

        public bool Intersects(ref BoundingBox box)
            => !(this.Max.X < box.Min.X || this.Min.X > box.Max.X || this.Max.Y < box.Min.Y || this.Min.Y > box.Max.Y || this.Max.Z < box.Min.Z || this.Min.Z > box.Max.Z);

        public void Intersects(ref BoundingSphere sphere, out bool result)
        {
            Vector3 clamped = Vector3.Min(Vector3.Max(sphere.Center, this.Min), this.Max);
            result = Vector3.DistanceSquared(sphere.Center, clamped) <= sphere.Radius * sphere.Radius;
        }

        public static bool operator ==(BoundingBox a, BoundingBox b) => a.Equals(b);

        public static bool operator !=(BoundingBox a, BoundingBox b) => !a.Equals(b);

        public bool Equals(BoundingBox other) => this.Min == other.Min && this.Max == other.Max;

        public override bool Equals(object obj) => obj is BoundingBox b && this.Equals(b);

        public override int GetHashCode() => HashCode.Combine(this.Min, this.Max);

        public override string ToString() => $"Min:{this.Min} Max:{this.Max}";
    }
}
