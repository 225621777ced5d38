// Working replacement: rotation quaternion (Hamilton product, X Y Z W), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static readonly Quaternion Identity = new Quaternion(0f, 0f, 0f, 1f);

        public Quaternion(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }

        public Quaternion(Vector3 vector, float w)
        {
            this.X = vector.X;
            this.Y = vector.Y;
            this.Z = vector.Z;
            this.W = w;
        }

        private float Length() => MathF.Sqrt(this.LengthSquared());

        private float LengthSquared() => (this.X * this.X) + (this.Y * this.Y) + (this.Z * this.Z) + (this.W * this.W);

        public void Normalize()
        {
            float l = this.Length();
            if (l > 0f)
            {
                float inv = 1f / l;
                this.X *= inv;
                this.Y *= inv;
                this.Z *= inv;
                this.W *= inv;
            }
        }

        public static Quaternion Normalize(Quaternion q)
        {
            q.Normalize();
            return q;
        }

        private static float Dot(Quaternion a, Quaternion b) => (a.X * b.X) + (a.Y * b.Y) + (a.Z * b.Z) + (a.W * b.W);

        public static Quaternion Inverse(Quaternion q)
        {
            float ls = q.LengthSquared();
            float inv = ls > 0f ? 1f / ls : 0f;
            return new Quaternion(-q.X * inv, -q.Y * inv, -q.Z * inv, q.W * inv);
        }

        public static void Inverse(ref Quaternion q, out Quaternion result) => result = Inverse(q);

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float half = angle * 0.5f;
            float s = MathF.Sin(half);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, MathF.Cos(half));
        }

        // Yaw around Y, pitch around X, roll around Z (roll applied first, then pitch, then yaw).
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float sr = MathF.Sin(roll * 0.5f), cr = MathF.Cos(roll * 0.5f);
            float sp = MathF.Sin(pitch * 0.5f), cp = MathF.Cos(pitch * 0.5f);
            float sy = MathF.Sin(yaw * 0.5f), cy = MathF.Cos(yaw * 0.5f);
            return new Quaternion(
                (cy * sp * cr) + (sy * cp * sr),
                (sy * cp * cr) - (cy * sp * sr),
                (cy * cp * sr) - (sy * sp * cr),
                (cy * cp * cr) + (sy * sp * sr));
        }

        // Euler angles as (pitch X, yaw Y, roll Z).
        public static Quaternion CreateFromEuler(Vector3 euler) => CreateFromYawPitchRoll(euler.Y, euler.X, euler.Z);

        // Inverse of CreateFromEuler: returns (pitch X, yaw Y, roll Z) in radians.
        public static Vector3 ToEuler(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float sinPitch = MathHelper.Clamp(2f * ((q.W * q.X) - (q.Y * q.Z)), -1f, 1f);
            float pitch = MathF.Asin(sinPitch);
            float yaw, roll;
            if (MathF.Abs(sinPitch) > 0.99999f)
            {
                // Gimbal lock: fold the roll into the yaw.
                yaw = MathF.Atan2(-2f * ((q.X * q.Z) - (q.W * q.Y)), 1f - (2f * (yy + zz)));
                roll = 0f;
            }
            else
            {
                yaw = MathF.Atan2(2f * ((q.X * q.Z) + (q.W * q.Y)), 1f - (2f * (xx + yy)));
                roll = MathF.Atan2(2f * ((q.X * q.Y) + (q.W * q.Z)), 1f - (2f * (xx + zz)));
            }

            return new Vector3(pitch, yaw, roll);
        }

        public static void ToEuler(ref Quaternion q, out Vector3 result) => result = ToEuler(q);

        internal static Quaternion CreateFromRotationMatrix(Matrix4x4 m)
        {
            float trace = m.M11 + m.M22 + m.M33;
            Quaternion q;
            if (trace > 0f)
            {
                float s = MathF.Sqrt(trace + 1f);
                q.W = s * 0.5f;
                s = 0.5f / s;
                q.X = (m.M23 - m.M32) * s;
                q.Y = (m.M31 - m.M13) * s;
                q.Z = (m.M12 - m.M21) * s;
            }
            else if (m.M11 >= m.M22 && m.M11 >= m.M33)
            {
                float s = MathF.Sqrt(1f + m.M11 - m.M22 - m.M33);
                float inv = 0.5f / s;
                q.X = 0.5f * s;
                q.Y = (m.M12 + m.M21) * inv;
                q.Z = (m.M13 + m.M31) * inv;
                q.W = (m.M23 - m.M32) * inv;
            }
            else if (m.M22 > m.M33)
            {
                float s = MathF.Sqrt(1f + m.M22 - m.M11 - m.M33);
                float inv = 0.5f / s;
                q.X = (m.M21 + m.M12) * inv;
                q.Y = 0.5f * s;
                q.Z = (m.M32 + m.M23) * inv;
                q.W = (m.M31 - m.M13) * inv;
            }
            else
            {
                float s = MathF.Sqrt(1f + m.M33 - m.M11 - m.M22);
                float inv = 0.5f / s;
                q.X = (m.M31 + m.M13) * inv;
                q.Y = (m.M32 + m.M23) * inv;
                q.Z = 0.5f * s;
                q.W = (m.M12 - m.M21) * inv;
            }

            return q;
        }

        // Rotation whose Forward (-Z) looks along forward with the given up.
        public static Quaternion CreateFromLookAt(Vector3 forward, Vector3 up)
        {
            Vector3 back = Vector3.Normalize(-forward);
            Vector3 right = Vector3.Normalize(Vector3.Cross(up, back));
            Vector3 newUp = Vector3.Cross(back, right);
            Matrix4x4 m = Matrix4x4.Identity;
            m.M11 = right.X; m.M12 = right.Y; m.M13 = right.Z;
            m.M21 = newUp.X; m.M22 = newUp.Y; m.M23 = newUp.Z;
            m.M31 = back.X; m.M32 = back.Y; m.M33 = back.Z;
            return Normalize(CreateFromRotationMatrix(m));
        }

        public static void CreateFromLookAt(ref Vector3 forward, ref Vector3 up, out Quaternion result) => result = CreateFromLookAt(forward, up);

        // Shortest rotation taking 'from' onto 'to'.
        private static Quaternion CreateFromTwoVectors(Vector3 from, Vector3 to)
        {
            from = Vector3.Normalize(from);
            to = Vector3.Normalize(to);
            float d = Vector3.Dot(from, to);
            if (d < -0.999999f)
            {
                Vector3 axis = Vector3.Cross(Vector3.UnitX, from);
                if (axis.LengthSquared() < 1e-6f)
                {
                    axis = Vector3.Cross(Vector3.UnitY, from);
                }

                return CreateFromAxisAngle(Vector3.Normalize(axis), MathHelper.Pi);
            }

            Vector3 c = Vector3.Cross(from, to);
            return Normalize(new Quaternion(c.X, c.Y, c.Z, 1f + d));
        }

        // Rotation taking UnitZ (the normal of the XY plane) onto the given vector.
        public static void CreateFromTwoVectors(ref Vector3 to, out Quaternion result) => result = CreateFromTwoVectors(Vector3.UnitZ, to);

        // Spherical interpolation along the shorter arc.
        public static Quaternion Slerp(Quaternion a, Quaternion b, float amount)
        {
            float cos = Dot(a, b);
            float sign = 1f;
            if (cos < 0f)
            {
                cos = -cos;
                sign = -1f;
            }

            float s1, s2;
            if (cos > 0.999999f)
            {
                s1 = 1f - amount;
                s2 = sign * amount;
            }
            else
            {
                float omega = MathF.Acos(cos);
                float invSin = 1f / MathF.Sin(omega);
                s1 = MathF.Sin((1f - amount) * omega) * invSin;
                s2 = sign * MathF.Sin(amount * omega) * invSin;
            }

            return new Quaternion((s1 * a.X) + (s2 * b.X), (s1 * a.Y) + (s2 * b.Y), (s1 * a.Z) + (s2 * b.Z), (s1 * a.W) + (s2 * b.W));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
            => new Quaternion(
                (a.W * b.X) + (a.X * b.W) + (a.Y * b.Z) - (a.Z * b.Y),
                (a.W * b.Y) - (a.X * b.Z) + (a.Y * b.W) + (a.Z * b.X),
                (a.W * b.Z) + (a.X * b.Y) - (a.Y * b.X) + (a.Z * b.W),
                (a.W * b.W) - (a.X * b.X) - (a.Y * b.Y) - (a.Z * b.Z));

        public static Quaternion operator *(Quaternion a, float s) => new Quaternion(a.X * s, a.Y * s, a.Z * s, a.W * s);

        public static bool operator ==(Quaternion a, Quaternion b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;

        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => this == other;

        public override bool Equals(object obj) => obj is Quaternion q && this == q;

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Z, this.W);

        public override string ToString() => $"X:{this.X} Y:{this.Y} Z:{this.Z} W:{this.W}";
    }
}
