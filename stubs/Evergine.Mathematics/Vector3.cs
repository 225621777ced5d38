// Working replacement: 3D float vector (right-handed, Forward = -Z), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3 Zero = new Vector3(0f);
        public static readonly Vector3 One = new Vector3(1f);
        public static readonly Vector3 UnitX = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 UnitY = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 UnitZ = new Vector3(0f, 0f, 1f);
        public static readonly Vector3 Up = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 Down = new Vector3(0f, -1f, 0f);
        public static readonly Vector3 Right = new Vector3(1f, 0f, 0f);
        public static readonly Vector3 Left = new Vector3(-1f, 0f, 0f);
        public static readonly Vector3 Forward = new Vector3(0f, 0f, -1f);
        public static readonly Vector3 Backward = new Vector3(0f, 0f, 1f);

        public Vector3(float value)
        {
            this.X = value;
            this.Y = value;
            this.Z = value;
        }

        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Vector3(Vector2 value, float z)
        {
            this.X = value.X;
            this.Y = value.Y;
            this.Z = z;
        }

        public float Length() => MathF.Sqrt((this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z));

        public float LengthSquared() => (this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z);

        public void Normalize()
        {
            float l = this.Length();
            if (l > 0f)
            {
                float inv = 1f / l;
                this.X *= inv;
                this.Y *= inv;
                this.Z *= inv;
            }
        }

        public static Vector3 Normalize(Vector3 v)
        {
            v.Normalize();
            return v;
        }

        public static float Dot(Vector3 a, Vector3 b) => (a.X * b.X) + (a.Y * b.Y) + (a.Z * b.Z);

        public static void Dot(ref Vector3 a, ref Vector3 b, out float result) => result = (a.X * b.X) + (a.Y * b.Y) + (a.Z * b.Z);

        public static Vector3 Cross(Vector3 a, Vector3 b)
            => new Vector3((a.Y * b.Z) - (a.Z * b.Y), (a.Z * b.X) - (a.X * b.Z), (a.X * b.Y) - (a.Y * b.X));

        public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result) => result = Cross(a, b);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();

        public static float DistanceSquared(Vector3 a, Vector3 b) => (a - b).LengthSquared();

        public static void DistanceSquared(ref Vector3 a, ref Vector3 b, out float result) => result = (a - b).LengthSquared();

        public static void Distance(ref Vector3 a, ref Vector3 b, out float result) => result = (a - b).Length();

        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(MathF.Min(a.X, b.X), MathF.Min(a.Y, b.Y), MathF.Min(a.Z, b.Z));

        public static void Min(ref Vector3 a, ref Vector3 b, out Vector3 result) => result = Min(a, b);

        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(MathF.Max(a.X, b.X), MathF.Max(a.Y, b.Y), MathF.Max(a.Z, b.Z));

        public static void Max(ref Vector3 a, ref Vector3 b, out Vector3 result) => result = Max(a, b);

        public float Max() => MathF.Max(this.X, MathF.Max(this.Y, this.Z));

        public static Vector3 Lerp(Vector3 a, Vector3 b, float amount) => a + ((b - a) * amount);

        public static void Lerp(ref Vector3 a, ref Vector3 b, float amount, out Vector3 result) => result = a + ((b - a) * amount);

        // Angle in radians between two vectors.
        public static float Angle(Vector3 a, Vector3 b)
        {
            float d = MathF.Sqrt(a.LengthSquared() * b.LengthSquared());
            if (d < 1e-15f)
            {
                return 0f;
            }

            return MathF.Acos(MathHelper.Clamp(Dot(a, b) / d, -1f, 1f));
        }

        // Point transform with a row-vector matrix (v * M, translation in M41..M43).
        public static Vector3 Transform(Vector3 v, Matrix4x4 m)
            => new Vector3(
                (v.X * m.M11) + (v.Y * m.M21) + (v.Z * m.M31) + m.M41,
                (v.X * m.M12) + (v.Y * m.M22) + (v.Z * m.M32) + m.M42,
                (v.X * m.M13) + (v.Y * m.M23) + (v.Z * m.M33) + m.M43);

        public static void Transform(ref Vector3 v, ref Matrix4x4 m, out Vector3 result) => result = Transform(v, m);

        public static Vector3 Transform(Vector3 v, Quaternion q)
        {
            float x2 = q.X + q.X, y2 = q.Y + q.Y, z2 = q.Z + q.Z;
            float wx = q.W * x2, wy = q.W * y2, wz = q.W * z2;
            float xx = q.X * x2, xy = q.X * y2, xz = q.X * z2;
            float yy = q.Y * y2, yz = q.Y * z2, zz = q.Z * z2;
            return new Vector3(
                (v.X * (1f - yy - zz)) + (v.Y * (xy - wz)) + (v.Z * (xz + wy)),
                (v.X * (xy + wz)) + (v.Y * (1f - xx - zz)) + (v.Z * (yz - wx)),
                (v.X * (xz - wy)) + (v.Y * (yz + wx)) + (v.Z * (1f - xx - yy)));
        }

        public static void Transform(ref Vector3 v, ref Quaternion q, out Vector3 result) => result = Transform(v, q);

        // Point transform followed by the perspective divide.
        public static Vector3 TransformCoordinate(Vector3 v, Matrix4x4 m)
        {
            float w = (v.X * m.M14) + (v.Y * m.M24) + (v.Z * m.M34) + m.M44;
            return Transform(v, m) / w;
        }

        public static void TransformCoordinate(ref Vector3 v, ref Matrix4x4 m, out Vector3 result) => result = TransformCoordinate(v, m);

        public static Vector3 TransformNormal(Vector3 v, Matrix4x4 m)
            => new Vector3(
                (v.X * m.M11) + (v.Y * m.M21) + (v.Z * m.M31),
                (v.X * m.M12) + (v.Y * m.M22) + (v.Z * m.M32),
                (v.X * m.M13) + (v.Y * m.M23) + (v.Z * m.M33));

        public static void TransformNormal(ref Vector3 v, ref Matrix4x4 m, out Vector3 result) => result = TransformNormal(v, m);

        public static unsafe void Transform(Vector3* v, ref Matrix4x4 m, Vector3* result) => *result = Transform(*v, m);

        public static unsafe void TransformNormal(Vector3* v, ref Matrix4x4 m, Vector3* result) => *result = TransformNormal(*v, m);

        // Critically damped spring towards target (velocity carried between calls).
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float deltaTime)
        {
            smoothTime = MathF.Max(0.0001f, smoothTime);
            float omega = 2f / smoothTime;
            float x = omega * deltaTime;
            float exp = 1f / (1f + x + (0.48f * x * x) + (0.235f * x * x * x));
            Vector3 change = current - target;
            Vector3 temp = (currentVelocity + (omega * change)) * deltaTime;
            currentVelocity = (currentVelocity - (omega * temp)) * exp;
            Vector3 output = target + ((change + temp) * exp);
            if (Dot(target - current, output - target) > 0f)
            {
                output = target;
                currentVelocity = Zero;
            }

            return output;
        }

        public Vector2 ToVector2() => new Vector2(this.X, this.Y);

        public Vector4 ToVector4(float w) => new Vector4(this.X, this.Y, this.Z, w);

        public void ToVector4(out Vector4 result, float w) => result = new Vector4(this.X, this.Y, this.Z, w);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        public static Vector3 operator -(Vector3 a) => new Vector3(-a.X, -a.Y, -a.Z);

        public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);

        public static Vector3 operator *(Vector3 a, float s) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        public static Vector3 operator *(float s, Vector3 a) => new Vector3(a.X * s, a.Y * s, a.Z * s);

        public static Vector3 operator /(Vector3 a, Vector3 b) => new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z);

        public static Vector3 operator /(Vector3 a, float s) => new Vector3(a.X / s, a.Y / s, a.Z / s);

        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public bool Equals(Vector3 other) => this == other;

        public override bool Equals(object obj) => obj is Vector3 v && this == v;

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Z);

        public override string ToString() => $"X:{this.X} Y:{this.Y} Z:{this.Z}";
    }
}
