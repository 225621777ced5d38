// Plain stand-in: internal double-precision helpers for the ray and sweep tests, which are computed for real.
using System;
using Evergine.Mathematics;

namespace BulletSharp
{
    internal struct V3d
    {
        public double X, Y, Z;

        public V3d(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public V3d(Vector3 v)
            : this(v.X, v.Y, v.Z)
        {
        }

        public static readonly V3d Zero = default(V3d);

        public double this[int i] => i == 0 ? this.X : (i == 1 ? this.Y : this.Z);

        public double LengthSq => (this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z);

        public double Length => Math.Sqrt(this.LengthSq);

        public V3d Normalized()
        {
            double l = this.Length;
            return l > 0 ? this / l : Zero;
        }

        public Vector3 ToVector3() => new Vector3((float)this.X, (float)this.Y, (float)this.Z);

        public static double Dot(V3d a, V3d b) => (a.X * b.X) + (a.Y * b.Y) + (a.Z * b.Z);

        public static V3d Cross(V3d a, V3d b) => new V3d((a.Y * b.Z) - (a.Z * b.Y), (a.Z * b.X) - (a.X * b.Z), (a.X * b.Y) - (a.Y * b.X));

        public static V3d Min(V3d a, V3d b) => new V3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));

        public static V3d Max(V3d a, V3d b) => new V3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));

        public static V3d operator +(V3d a, V3d b) => new V3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static V3d operator -(V3d a, V3d b) => new V3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static V3d operator -(V3d a) => new V3d(-a.X, -a.Y, -a.Z);

        public static V3d operator *(V3d a, double s) => new V3d(a.X * s, a.Y * s, a.Z * s);

        public static V3d operator *(V3d a, V3d b) => new V3d(a.X * b.X, a.Y * b.Y, a.Z * b.Z);

        public static V3d operator /(V3d a, double s) => new V3d(a.X / s, a.Y / s, a.Z / s);
    }

    /// <summary>
    /// Affine transform in the row-vector convention of the engine matrices: p' = p * L + T.
    /// </summary>
    internal struct Affine
    {
        public double M11, M12, M13, M21, M22, M23, M31, M32, M33;
        public V3d T;

        public static readonly Affine Identity = new Affine { M11 = 1, M22 = 1, M33 = 1 };

        public static Affine From(Matrix4x4 m) => new Affine
        {
            M11 = m.M11, M12 = m.M12, M13 = m.M13,
            M21 = m.M21, M22 = m.M22, M23 = m.M23,
            M31 = m.M31, M32 = m.M32, M33 = m.M33,
            T = new V3d(m.M41, m.M42, m.M43),
        };

        public Matrix4x4 ToMatrix() => new Matrix4x4
        {
            M11 = (float)this.M11, M12 = (float)this.M12, M13 = (float)this.M13,
            M21 = (float)this.M21, M22 = (float)this.M22, M23 = (float)this.M23,
            M31 = (float)this.M31, M32 = (float)this.M32, M33 = (float)this.M33,
            M41 = (float)this.T.X, M42 = (float)this.T.Y, M43 = (float)this.T.Z, M44 = 1,
        };

        public V3d Point(V3d p) => this.Vector(p) + this.T;

        public V3d Vector(V3d p) => new V3d(
            (p.X * this.M11) + (p.Y * this.M21) + (p.Z * this.M31),
            (p.X * this.M12) + (p.Y * this.M22) + (p.Z * this.M32),
            (p.X * this.M13) + (p.Y * this.M23) + (p.Z * this.M33));

        /// <summary>
        /// Carries a world direction into the local frame for support queries: d_local = L * d.
        /// </summary>
        public V3d DirToLocal(V3d d) => new V3d(
            (this.M11 * d.X) + (this.M12 * d.Y) + (this.M13 * d.Z),
            (this.M21 * d.X) + (this.M22 * d.Y) + (this.M23 * d.Z),
            (this.M31 * d.X) + (this.M32 * d.Y) + (this.M33 * d.Z));

        /// <summary>
        /// Transforms a local surface normal to this frame with the inverse transpose.
        /// </summary>
        public V3d Normal(V3d n) => this.Inverse().DirToLocal(n).Normalized();

        /// <summary>
        /// a then b: p * a then * b.
        /// </summary>
        public static Affine Mul(Affine a, Affine b) => new Affine
        {
            M11 = (a.M11 * b.M11) + (a.M12 * b.M21) + (a.M13 * b.M31),
            M12 = (a.M11 * b.M12) + (a.M12 * b.M22) + (a.M13 * b.M32),
            M13 = (a.M11 * b.M13) + (a.M12 * b.M23) + (a.M13 * b.M33),
            M21 = (a.M21 * b.M11) + (a.M22 * b.M21) + (a.M23 * b.M31),
            M22 = (a.M21 * b.M12) + (a.M22 * b.M22) + (a.M23 * b.M32),
            M23 = (a.M21 * b.M13) + (a.M22 * b.M23) + (a.M23 * b.M33),
            M31 = (a.M31 * b.M11) + (a.M32 * b.M21) + (a.M33 * b.M31),
            M32 = (a.M31 * b.M12) + (a.M32 * b.M22) + (a.M33 * b.M32),
            M33 = (a.M31 * b.M13) + (a.M32 * b.M23) + (a.M33 * b.M33),
            T = b.Point(a.T),
        };

        public Affine Inverse()
        {
            double c11 = (this.M22 * this.M33) - (this.M23 * this.M32);
            double c12 = (this.M23 * this.M31) - (this.M21 * this.M33);
            double c13 = (this.M21 * this.M32) - (this.M22 * this.M31);
            double det = (this.M11 * c11) + (this.M12 * c12) + (this.M13 * c13);
            double inv = det != 0 ? 1.0 / det : 0;
            var r = new Affine
            {
                M11 = c11 * inv,
                M12 = ((this.M13 * this.M32) - (this.M12 * this.M33)) * inv,
                M13 = ((this.M12 * this.M23) - (this.M13 * this.M22)) * inv,
                M21 = c12 * inv,
                M22 = ((this.M11 * this.M33) - (this.M13 * this.M31)) * inv,
                M23 = ((this.M13 * this.M21) - (this.M11 * this.M23)) * inv,
                M31 = c13 * inv,
                M32 = ((this.M12 * this.M31) - (this.M11 * this.M32)) * inv,
                M33 = ((this.M11 * this.M22) - (this.M12 * this.M21)) * inv,
            };
            r.T = -r.Vector(this.T);
            return r;
        }
    }

    internal static class MathConv
    {
        public static Matrix4x4 Identity => Affine.Identity.ToMatrix();

        public static Matrix4x4 Mul(Matrix4x4 a, Matrix4x4 b) => Affine.Mul(Affine.From(a), Affine.From(b)).ToMatrix();

        public static Matrix4x4 Inverse(Matrix4x4 a) => Affine.From(a).Inverse().ToMatrix();

        public static Vector3 Translation(Matrix4x4 m) => new Vector3(m.M41, m.M42, m.M43);

        public static Matrix4x4 WithTranslation(Matrix4x4 m, Vector3 t)
        {
            m.M41 = t.X;
            m.M42 = t.Y;
            m.M43 = t.Z;
            return m;
        }

        public static Vector3 TransformVector(Vector3 v, Matrix4x4 m) => Affine.From(m).Vector(new V3d(v)).ToVector3();

        /// <summary>
        /// Orientation of the rotation part of a matrix (rows are the rotated axes).
        /// </summary>
        public static Quaternion ToQuaternion(Matrix4x4 m)
        {
            double trace = m.M11 + m.M22 + m.M33;
            double x, y, z, w;
            if (trace > 0)
            {
                double s = Math.Sqrt(trace + 1.0) * 2;
                w = 0.25 * s;
                x = (m.M23 - m.M32) / s;
                y = (m.M31 - m.M13) / s;
                z = (m.M12 - m.M21) / s;
            }
            else if (m.M11 > m.M22 && m.M11 > m.M33)
            {
                double s = Math.Sqrt(1.0 + m.M11 - m.M22 - m.M33) * 2;
                w = (m.M23 - m.M32) / s;
                x = 0.25 * s;
                y = (m.M12 + m.M21) / s;
                z = (m.M13 + m.M31) / s;
            }
            else if (m.M22 > m.M33)
            {
                double s = Math.Sqrt(1.0 + m.M22 - m.M11 - m.M33) * 2;
                w = (m.M31 - m.M13) / s;
                x = (m.M12 + m.M21) / s;
                y = 0.25 * s;
                z = (m.M23 + m.M32) / s;
            }
            else
            {
                double s = Math.Sqrt(1.0 + m.M33 - m.M11 - m.M22) * 2;
                w = (m.M12 - m.M21) / s;
                x = (m.M13 + m.M31) / s;
                y = (m.M23 + m.M32) / s;
                z = 0.25 * s;
            }

            return new Quaternion { X = (float)x, Y = (float)y, Z = (float)z, W = (float)w };
        }
    }
}
