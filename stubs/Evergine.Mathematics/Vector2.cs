// Working replacement: 2D float vector, written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public static readonly Vector2 Zero = new Vector2(0f);
        public static readonly Vector2 One = new Vector2(1f);
        public static readonly Vector2 UnitX = new Vector2(1f, 0f);
        public static readonly Vector2 UnitY = new Vector2(0f, 1f);
        public static readonly Vector2 Center = new Vector2(0.5f, 0.5f);

        public Vector2(float value)
        {
            this.X = value;
            this.Y = value;
        }

        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public static Vector2 Clamp(Vector2 value, Vector2 min, Vector2 max)
            => new Vector2(MathHelper.Clamp(value.X, min.X, max.X), MathHelper.Clamp(value.Y, min.Y, max.Y));

        public Vector3 ToVector3(float z) => new Vector3(this.X, this.Y, z);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float amount) => a + ((b - a) * amount);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);

        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);

        public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);

        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);

        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);

        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;

        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 other) => this == other;

        public override bool Equals(object obj) => obj is Vector2 v && this == v;

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y);

        public override string ToString() => $"X:{this.X} Y:{this.Y}";
    }
}
