// Working replacement: view frustum from a view-projection matrix (depth 0..1, plane normals point inside), written from its callers.
namespace Evergine.Mathematics
{
    public class BoundingFrustum
    {
        private readonly Plane[] planes = new Plane[6];
        private readonly Vector3[] corners = new Vector3[8];
        private Matrix4x4 matrix;

        public BoundingFrustum(Matrix4x4 matrix)
        {
            this.SetMatrix(ref matrix);
        }

        public Matrix4x4 Matrix => this.matrix;

        public Plane Near => this.planes[0];

        // Planes: near, left, right, top, bottom, far (far last so it can be skipped).
        public void SetMatrix(ref Matrix4x4 value)
        {
            this.matrix = value;
            Matrix4x4 m = value;
            this.planes[0] = MakePlane(m.M13, m.M23, m.M33, m.M43);
            this.planes[1] = MakePlane(m.M14 + m.M11, m.M24 + m.M21, m.M34 + m.M31, m.M44 + m.M41);
            this.planes[2] = MakePlane(m.M14 - m.M11, m.M24 - m.M21, m.M34 - m.M31, m.M44 - m.M41);
            this.planes[3] = MakePlane(m.M14 - m.M12, m.M24 - m.M22, m.M34 - m.M32, m.M44 - m.M42);
            this.planes[4] = MakePlane(m.M14 + m.M12, m.M24 + m.M22, m.M34 + m.M32, m.M44 + m.M42);
            this.planes[5] = MakePlane(m.M14 - m.M13, m.M24 - m.M23, m.M34 - m.M33, m.M44 - m.M43);

            // Near face 0..3 then far face 4..7, each: top-left, top-right, bottom-right, bottom-left.
            Matrix4x4 inv = Matrix4x4.Invert(m);
            for (int i = 0; i < 8; i++)
            {
                float x = (i % 4 == 0 || i % 4 == 3) ? -1f : 1f;
                float y = (i % 4 < 2) ? 1f : -1f;
                float z = i < 4 ? 0f : 1f;
                this.corners[i] = Vector3.TransformCoordinate(new Vector3(x, y, z), inv);
            }
        }

        private static Plane MakePlane(float a, float b, float c, float d)
        {
            var p = new Plane(a, b, c, d);
            p.Normalize();
            return p;
        }

        public unsafe void GetCorners(Vector3* result)
        {
            for (int i = 0; i < 8; i++)
            {
                result[i] = this.corners[i];
            }
        }

        public bool Intersects(BoundingBox box, bool ignoreFarPlane = false)
        {
            this.Intersects(ref box, out bool result, ignoreFarPlane);
            return result;
        }

        // False only when the box lies wholly behind one plane.
        public void Intersects(ref BoundingBox box, out bool result, bool ignoreFarPlane = false)
        {
            Vector3 center = box.Center;
            Vector3 h = box.HalfExtent;
            int count = ignoreFarPlane ? 5 : 6;
            for (int i = 0; i < count; i++)
            {
                Vector3 n = this.planes[i].Normal;
                float r = (h.X * MathF.Abs(n.X)) + (h.Y * MathF.Abs(n.Y)) + (h.Z * MathF.Abs(n.Z));
                if (this.planes[i].PointDistance(ref center) < -r)
                {
                    result = false;
                    return;
                }
            }

            result = true;
        }

        public void Intersects(ref BoundingSphere sphere, out bool result)
        {
            for (int i = 0; i < 6; i++)
            {
                if (this.planes[i].PointDistance(ref sphere.Center) < -sphere.Radius)
                {
                    result = false;
                    return;
                }
            }

            result = true;
        }
    }
}
