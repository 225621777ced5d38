// Working replacement: 4x4 float matrix (row vectors, v * M, translation in M41..M43, right-handed), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix4x4 : IEquatable<Matrix4x4>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static readonly Matrix4x4 Identity = new Matrix4x4(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);

        public Matrix4x4(
            float m11, float m12, float m13, float m14,
            float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34,
            float m41, float m42, float m43, float m44)
        {
            this.M11 = m11; this.M12 = m12; this.M13 = m13; this.M14 = m14;
            this.M21 = m21; this.M22 = m22; this.M23 = m23; this.M24 = m24;
            this.M31 = m31; this.M32 = m32; this.M33 = m33; this.M34 = m34;
            this.M41 = m41; this.M42 = m42; this.M43 = m43; this.M44 = m44;
        }

        public Vector3 Right => new Vector3(this.M11, this.M12, this.M13);

        public Vector3 Left => new Vector3(-this.M11, -this.M12, -this.M13);

        public Vector3 Up => new Vector3(this.M21, this.M22, this.M23);

        public Vector3 Down => new Vector3(-this.M21, -this.M22, -this.M23);

        public Vector3 Backward => new Vector3(this.M31, this.M32, this.M33);

        public Vector3 Forward => new Vector3(-this.M31, -this.M32, -this.M33);

        public Vector3 Translation
        {
            get => new Vector3(this.M41, this.M42, this.M43);
            set { this.M41 = value.X; this.M42 = value.Y; this.M43 = value.Z; }
        }

        // The matrix with its translation zeroed.
        public Matrix4x4 Basis => new Matrix4x4(this.M11, this.M12, this.M13, this.M14, this.M21, this.M22, this.M23, this.M24, this.M31, this.M32, this.M33, this.M34, 0, 0, 0, this.M44);

        // Length of each basis row.
        public Vector3 Scale => new Vector3(this.Right.Length(), this.Up.Length(), this.Backward.Length());

        // Rotation of the basis once the scale is taken out.
        public Quaternion Orientation
        {
            get
            {
                Vector3 s = this.Scale;
                Matrix4x4 m = Identity;
                if (s.X != 0f) { m.M11 = this.M11 / s.X; m.M12 = this.M12 / s.X; m.M13 = this.M13 / s.X; }
                if (s.Y != 0f) { m.M21 = this.M21 / s.Y; m.M22 = this.M22 / s.Y; m.M23 = this.M23 / s.Y; }
                if (s.Z != 0f) { m.M31 = this.M31 / s.Z; m.M32 = this.M32 / s.Z; m.M33 = this.M33 / s.Z; }
                return Quaternion.Normalize(Quaternion.CreateFromRotationMatrix(m));
            }
        }

        // Address of M11 (16 floats, row by row) for native calls; valid while the matrix does not move.
        public unsafe float* Pointer() => (float*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this.M11);

        public float Determinant()
        {
            float a = this.M11, b = this.M12, c = this.M13, d = this.M14;
            float e = this.M21, f = this.M22, g = this.M23, h = this.M24;
            float i = this.M31, j = this.M32, k = this.M33, l = this.M34;
            float m = this.M41, n = this.M42, o = this.M43, p = this.M44;
            float kp_lo = (k * p) - (l * o), jp_ln = (j * p) - (l * n), jo_kn = (j * o) - (k * n);
            float ip_lm = (i * p) - (l * m), io_km = (i * o) - (k * m), in_jm = (i * n) - (j * m);
            return (a * ((f * kp_lo) - (g * jp_ln) + (h * jo_kn)))
                 - (b * ((e * kp_lo) - (g * ip_lm) + (h * io_km)))
                 + (c * ((e * jp_ln) - (f * ip_lm) + (h * in_jm)))
                 - (d * ((e * jo_kn) - (f * io_km) + (g * in_jm)));
        }

        public void Invert() => this = Invert(this);

        public static Matrix4x4 Invert(Matrix4x4 mat)
        {
            float a = mat.M11, b = mat.M12, c = mat.M13, d = mat.M14;
            float e = mat.M21, f = mat.M22, g = mat.M23, h = mat.M24;
            float i = mat.M31, j = mat.M32, k = mat.M33, l = mat.M34;
            float m = mat.M41, n = mat.M42, o = mat.M43, p = mat.M44;

            float kp_lo = (k * p) - (l * o), jp_ln = (j * p) - (l * n), jo_kn = (j * o) - (k * n);
            float ip_lm = (i * p) - (l * m), io_km = (i * o) - (k * m), in_jm = (i * n) - (j * m);

            float a11 = +((f * kp_lo) - (g * jp_ln) + (h * jo_kn));
            float a12 = -((e * kp_lo) - (g * ip_lm) + (h * io_km));
            float a13 = +((e * jp_ln) - (f * ip_lm) + (h * in_jm));
            float a14 = -((e * jo_kn) - (f * io_km) + (g * in_jm));
            float det = (a * a11) + (b * a12) + (c * a13) + (d * a14);
            if (MathF.Abs(det) < float.Epsilon)
            {
                return new Matrix4x4(
                    float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN,
                    float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN);
            }

            float invDet = 1f / det;
            Matrix4x4 r;
            r.M11 = a11 * invDet;
            r.M21 = a12 * invDet;
            r.M31 = a13 * invDet;
            r.M41 = a14 * invDet;
            r.M12 = -((b * kp_lo) - (c * jp_ln) + (d * jo_kn)) * invDet;
            r.M22 = +((a * kp_lo) - (c * ip_lm) + (d * io_km)) * invDet;
            r.M32 = -((a * jp_ln) - (b * ip_lm) + (d * in_jm)) * invDet;
            r.M42 = +((a * jo_kn) - (b * io_km) + (c * in_jm)) * invDet;

            float gp_ho = (g * p) - (h * o), fp_hn = (f * p) - (h * n), fo_gn = (f * o) - (g * n);
            float ep_hm = (e * p) - (h * m), eo_gm = (e * o) - (g * m), en_fm = (e * n) - (f * m);
            r.M13 = +((b * gp_ho) - (c * fp_hn) + (d * fo_gn)) * invDet;
            r.M23 = -((a * gp_ho) - (c * ep_hm) + (d * eo_gm)) * invDet;
            r.M33 = +((a * fp_hn) - (b * ep_hm) + (d * en_fm)) * invDet;
            r.M43 = -((a * fo_gn) - (b * eo_gm) + (c * en_fm)) * invDet;

            float gl_hk = (g * l) - (h * k), fl_hj = (f * l) - (h * j), fk_gj = (f * k) - (g * j);
            float el_hi = (e * l) - (h * i), ek_gi = (e * k) - (g * i), ej_fi = (e * j) - (f * i);
            r.M14 = -((b * gl_hk) - (c * fl_hj) + (d * fk_gj)) * invDet;
            r.M24 = +((a * gl_hk) - (c * el_hi) + (d * ek_gi)) * invDet;
            r.M34 = -((a * fl_hj) - (b * el_hi) + (d * ej_fi)) * invDet;
            r.M44 = +((a * fk_gj) - (b * ek_gi) + (c * ej_fi)) * invDet;
            return r;
        }

        public static void Invert(ref Matrix4x4 m, out Matrix4x4 result) => result = Invert(m);

        public static Matrix4x4 Transpose(Matrix4x4 m)
            => new Matrix4x4(
                m.M11, m.M21, m.M31, m.M41,
                m.M12, m.M22, m.M32, m.M42,
                m.M13, m.M23, m.M33, m.M43,
                m.M14, m.M24, m.M34, m.M44);

        public static void Transpose(ref Matrix4x4 m, out Matrix4x4 result) => result = Transpose(m);

        public static Matrix4x4 Multiply(Matrix4x4 a, Matrix4x4 b) => a * b;

        public static void Multiply(ref Matrix4x4 a, ref Matrix4x4 b, out Matrix4x4 result) => result = a * b;

        public static Matrix4x4 Lerp(Matrix4x4 a, Matrix4x4 b, float amount)
            => new Matrix4x4(
                MathHelper.Lerp(a.M11, b.M11, amount), MathHelper.Lerp(a.M12, b.M12, amount), MathHelper.Lerp(a.M13, b.M13, amount), MathHelper.Lerp(a.M14, b.M14, amount),
                MathHelper.Lerp(a.M21, b.M21, amount), MathHelper.Lerp(a.M22, b.M22, amount), MathHelper.Lerp(a.M23, b.M23, amount), MathHelper.Lerp(a.M24, b.M24, amount),
                MathHelper.Lerp(a.M31, b.M31, amount), MathHelper.Lerp(a.M32, b.M32, amount), MathHelper.Lerp(a.M33, b.M33, amount), MathHelper.Lerp(a.M34, b.M34, amount),
                MathHelper.Lerp(a.M41, b.M41, amount), MathHelper.Lerp(a.M42, b.M42, amount), MathHelper.Lerp(a.M43, b.M43, amount), MathHelper.Lerp(a.M44, b.M44, amount));

        public static Matrix4x4 CreateTranslation(Vector3 position)
        {
            Matrix4x4 r = Identity;
            r.M41 = position.X;
            r.M42 = position.Y;
            r.M43 = position.Z;
            return r;
        }

        public static void CreateTranslation(ref Vector3 position, out Matrix4x4 result) => result = CreateTranslation(position);

        public static Matrix4x4 CreateScale(Vector3 scale)
        {
            Matrix4x4 r = Identity;
            r.M11 = scale.X;
            r.M22 = scale.Y;
            r.M33 = scale.Z;
            return r;
        }

        public static Matrix4x4 CreateRotationY(float radians)
        {
            float c = MathF.Cos(radians), s = MathF.Sin(radians);
            Matrix4x4 r = Identity;
            r.M11 = c; r.M13 = -s;
            r.M31 = s; r.M33 = c;
            return r;
        }

        public static Matrix4x4 CreateFromAxisAngle(Vector3 axis, float angle)
            => CreateFromQuaternion(Quaternion.CreateFromAxisAngle(Vector3.Normalize(axis), angle));

        private static Matrix4x4 CreateFromQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, wz = q.Z * q.W, xz = q.Z * q.X;
            float wy = q.Y * q.W, yz = q.Y * q.Z, wx = q.X * q.W;
            Matrix4x4 r = Identity;
            r.M11 = 1f - (2f * (yy + zz));
            r.M12 = 2f * (xy + wz);
            r.M13 = 2f * (xz - wy);
            r.M21 = 2f * (xy - wz);
            r.M22 = 1f - (2f * (zz + xx));
            r.M23 = 2f * (yz + wx);
            r.M31 = 2f * (xz + wy);
            r.M32 = 2f * (yz - wx);
            r.M33 = 1f - (2f * (yy + xx));
            return r;
        }

        public static void CreateFromQuaternion(ref Quaternion q, out Matrix4x4 result) => result = CreateFromQuaternion(q);

        // Scale, then rotation, then translation (S * R * T).
        public static Matrix4x4 CreateFromTRS(Vector3 translation, Quaternion rotation, Vector3 scale)
        {
            Matrix4x4 r = CreateFromQuaternion(rotation);
            r.M11 *= scale.X; r.M12 *= scale.X; r.M13 *= scale.X;
            r.M21 *= scale.Y; r.M22 *= scale.Y; r.M23 *= scale.Y;
            r.M31 *= scale.Z; r.M32 *= scale.Z; r.M33 *= scale.Z;
            r.M41 = translation.X; r.M42 = translation.Y; r.M43 = translation.Z;
            return r;
        }

        public static Matrix4x4 CreateFromTR(Vector3 translation, Quaternion rotation) => CreateFromTRS(translation, rotation, Vector3.One);

        public static void CreateFromTR(ref Vector3 translation, ref Quaternion rotation, out Matrix4x4 result)
            => result = CreateFromTRS(translation, rotation, Vector3.One);

        public static void CreateFromTS(ref Vector3 translation, ref Vector3 scale, out Matrix4x4 result)
            => result = CreateFromTRS(translation, Quaternion.Identity, scale);

        public static void CreateFromTS(ref Vector3 translation, float scale, out Matrix4x4 result)
            => result = CreateFromTRS(translation, Quaternion.Identity, new Vector3(scale));

        // Right-handed view matrix.
        public static Matrix4x4 CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(position - target);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix4x4(
                x.X, y.X, z.X, 0f,
                x.Y, y.Y, z.Y, 0f,
                x.Z, y.Z, z.Z, 0f,
                -Vector3.Dot(x, position), -Vector3.Dot(y, position), -Vector3.Dot(z, position), 1f);
        }

        public static void CreateLookAt(ref Vector3 position, ref Vector3 target, ref Vector3 up, out Matrix4x4 result)
            => result = CreateLookAt(position, target, up);

        // Right-handed perspective. homogeneousDepthProjection: depth 0..1 when true, -1..1 when false; reverseZ puts near at the far end.
        public static Matrix4x4 CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance, bool isVerticalFOV = true, bool homogeneousDepthProjection = true, bool reverseZ = false)
        {
            float scale = 1f / MathF.Tan(fieldOfView * 0.5f);
            float xScale = isVerticalFOV ? scale / aspectRatio : scale;
            float yScale = isVerticalFOV ? scale : scale * aspectRatio;
            Matrix4x4 r = default;
            r.M11 = xScale;
            r.M22 = yScale;
            r.M34 = -1f;
            SetPerspectiveDepth(ref r, nearPlaneDistance, farPlaneDistance, homogeneousDepthProjection, reverseZ);
            return r;
        }

        public static Matrix4x4 CreatePerspectiveOffCenter(float left, float right, float bottom, float top, float nearPlaneDistance, float farPlaneDistance, bool homogeneousDepthProjection = true, bool reverseZ = false)
        {
            Matrix4x4 r = default;
            r.M11 = 2f * nearPlaneDistance / (right - left);
            r.M22 = 2f * nearPlaneDistance / (top - bottom);
            r.M31 = (left + right) / (right - left);
            r.M32 = (top + bottom) / (top - bottom);
            r.M34 = -1f;
            SetPerspectiveDepth(ref r, nearPlaneDistance, farPlaneDistance, homogeneousDepthProjection, reverseZ);
            return r;
        }

        public static void CreatePerspectiveOffCenter(float left, float right, float bottom, float top, float nearPlaneDistance, float farPlaneDistance, bool homogeneousDepthProjection, out Matrix4x4 result)
            => result = CreatePerspectiveOffCenter(left, right, bottom, top, nearPlaneDistance, farPlaneDistance, homogeneousDepthProjection);

        // Remaps clip depth -1..1 to 0..1 (z' = (z + w) / 2).
        public Matrix4x4 FlipZTo01()
        {
            Matrix4x4 r = this;
            r.M13 = (this.M13 + this.M14) * 0.5f;
            r.M23 = (this.M23 + this.M24) * 0.5f;
            r.M33 = (this.M33 + this.M34) * 0.5f;
            r.M43 = (this.M43 + this.M44) * 0.5f;
            return r;
        }

        // renderTargetFlipped: Y points down (bottom and top swap).
        public static Matrix4x4 CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane, bool homogeneousDepthProjection = true, bool reverseZ = false, bool renderTargetFlipped = false)
            => renderTargetFlipped
                ? CreateOrthographicOffCenter(-width * 0.5f, width * 0.5f, height * 0.5f, -height * 0.5f, zNearPlane, zFarPlane, homogeneousDepthProjection, reverseZ)
                : CreateOrthographicOffCenter(-width * 0.5f, width * 0.5f, -height * 0.5f, height * 0.5f, zNearPlane, zFarPlane, homogeneousDepthProjection, reverseZ);

        public static void CreateOrthographic(float width, float height, float zNearPlane, float zFarPlane, bool homogeneousDepthProjection, out Matrix4x4 result)
            => result = CreateOrthographic(width, height, zNearPlane, zFarPlane, homogeneousDepthProjection);

        private static Matrix4x4 CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane, bool homogeneousDepthProjection = true, bool reverseZ = false)
        {
            Matrix4x4 r = Identity;
            r.M11 = 2f / (right - left);
            r.M22 = 2f / (top - bottom);
            r.M41 = (left + right) / (left - right);
            r.M42 = (top + bottom) / (bottom - top);
            if (homogeneousDepthProjection)
            {
                r.M33 = 1f / (zNearPlane - zFarPlane);
                r.M43 = zNearPlane / (zNearPlane - zFarPlane);
            }
            else
            {
                r.M33 = 2f / (zNearPlane - zFarPlane);
                r.M43 = (zNearPlane + zFarPlane) / (zNearPlane - zFarPlane);
            }

            ReverseDepth(ref r, homogeneousDepthProjection, reverseZ);
            return r;
        }

        public static void CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane, bool homogeneousDepthProjection, bool reverseZ, out Matrix4x4 result)
            => result = CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane, homogeneousDepthProjection, reverseZ);

        private static void SetPerspectiveDepth(ref Matrix4x4 r, float near, float far, bool zeroToOne, bool reverseZ)
        {
            if (zeroToOne)
            {
                r.M33 = far / (near - far);
                r.M43 = near * far / (near - far);
            }
            else
            {
                r.M33 = (far + near) / (near - far);
                r.M43 = 2f * near * far / (near - far);
            }

            ReverseDepth(ref r, zeroToOne, reverseZ);
        }

        // Reversed depth: 0..1 becomes w - z, -1..1 becomes -z.
        private static void ReverseDepth(ref Matrix4x4 r, bool zeroToOne, bool reverseZ)
        {
            if (!reverseZ)
            {
                return;
            }

            if (zeroToOne)
            {
                r.M13 = r.M14 - r.M13;
                r.M23 = r.M24 - r.M23;
                r.M33 = r.M34 - r.M33;
                r.M43 = r.M44 - r.M43;
            }
            else
            {
                r.M13 = -r.M13;
                r.M23 = -r.M23;
                r.M33 = -r.M33;
                r.M43 = -r.M43;
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 r;
            r.M11 = (a.M11 * b.M11) + (a.M12 * b.M21) + (a.M13 * b.M31) + (a.M14 * b.M41);
            r.M12 = (a.M11 * b.M12) + (a.M12 * b.M22) + (a.M13 * b.M32) + (a.M14 * b.M42);
            r.M13 = (a.M11 * b.M13) + (a.M12 * b.M23) + (a.M13 * b.M33) + (a.M14 * b.M43);
            r.M14 = (a.M11 * b.M14) + (a.M12 * b.M24) + (a.M13 * b.M34) + (a.M14 * b.M44);
            r.M21 = (a.M21 * b.M11) + (a.M22 * b.M21) + (a.M23 * b.M31) + (a.M24 * b.M41);
            r.M22 = (a.M21 * b.M12) + (a.M22 * b.M22) + (a.M23 * b.M32) + (a.M24 * b.M42);
            r.M23 = (a.M21 * b.M13) + (a.M22 * b.M23) + (a.M23 * b.M33) + (a.M24 * b.M43);
            r.M24 = (a.M21 * b.M14) + (a.M22 * b.M24) + (a.M23 * b.M34) + (a.M24 * b.M44);
            r.M31 = (a.M31 * b.M11) + (a.M32 * b.M21) + (a.M33 * b.M31) + (a.M34 * b.M41);
            r.M32 = (a.M31 * b.M12) + (a.M32 * b.M22) + (a.M33 * b.M32) + (a.M34 * b.M42);
            r.M33 = (a.M31 * b.M13) + (a.M32 * b.M23) + (a.M33 * b.M33) + (a.M34 * b.M43);
            r.M34 = (a.M31 * b.M14) + (a.M32 * b.M24) + (a.M33 * b.M34) + (a.M34 * b.M44);
            r.M41 = (a.M41 * b.M11) + (a.M42 * b.M21) + (a.M43 * b.M31) + (a.M44 * b.M41);
            r.M42 = (a.M41 * b.M12) + (a.M42 * b.M22) + (a.M43 * b.M32) + (a.M44 * b.M42);
            r.M43 = (a.M41 * b.M13) + (a.M42 * b.M23) + (a.M43 * b.M33) + (a.M44 * b.M43);
            r.M44 = (a.M41 * b.M14) + (a.M42 * b.M24) + (a.M43 * b.M34) + (a.M44 * b.M44);
            return r;
        }

        public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(b);

        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(b);

        public bool Equals(Matrix4x4 o)
            => this.M11 == o.M11 && this.M12 == o.M12 && this.M13 == o.M13 && this.M14 == o.M14
            && this.M21 == o.M21 && this.M22 == o.M22 && this.M23 == o.M23 && this.M24 == o.M24
            && this.M31 == o.M31 && this.M32 == o.M32 && this.M33 == o.M33 && this.M34 == o.M34
            && this.M41 == o.M41 && this.M42 == o.M42 && this.M43 == o.M43 && this.M44 == o.M44;

        public override bool Equals(object obj) => obj is Matrix4x4 m && this.Equals(m);

        public bool Equals(ref Matrix4x4 o) => this.Equals(o);

        /// <summary>
        /// Element-wise comparison where each pair may differ by maxRelativeError times the larger
        /// magnitude of the two.
        /// </summary>
        public bool Equals(ref Matrix4x4 o, float maxRelativeError)
        {
            float[] a = { this.M11, this.M12, this.M13, this.M14, this.M21, this.M22, this.M23, this.M24, this.M31, this.M32, this.M33, this.M34, this.M41, this.M42, this.M43, this.M44 };
            float[] b = { o.M11, o.M12, o.M13, o.M14, o.M21, o.M22, o.M23, o.M24, o.M31, o.M32, o.M33, o.M34, o.M41, o.M42, o.M43, o.M44 };
            for (int i = 0; i < 16; i++)
            {
                float diff = System.Math.Abs(a[i] - b[i]);
                if (diff > maxRelativeError * System.Math.Max(System.Math.Abs(a[i]), System.Math.Abs(b[i])))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            var h = default(HashCode);
            h.Add(this.M11); h.Add(this.M12); h.Add(this.M13); h.Add(this.M14);
            h.Add(this.M21); h.Add(this.M22); h.Add(this.M23); h.Add(this.M24);
            h.Add(this.M31); h.Add(this.M32); h.Add(this.M33); h.Add(this.M34);
            h.Add(this.M41); h.Add(this.M42); h.Add(this.M43); h.Add(this.M44);
            return h.ToHashCode();
        }

        public override string ToString()
            => $"[{this.M11} {this.M12} {this.M13} {this.M14}] [{this.M21} {this.M22} {this.M23} {this.M24}] [{this.M31} {this.M32} {this.M33} {this.M34}] [{this.M41} {this.M42} {this.M43} {this.M44}]";
    }
}
