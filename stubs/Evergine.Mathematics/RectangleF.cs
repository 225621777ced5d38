// Working replacement: float rectangle (X, Y, Width, Height; Y grows downwards), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RectangleF : IEquatable<RectangleF>
    {
        public float X;
        public float Y;
        public float Width;
        public float Height;

        public RectangleF(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public float Left => this.X;

        public float Right => this.X + this.Width;

        public float Top => this.Y;

        public float Bottom => this.Y + this.Height;

        public bool Equals(RectangleF other) => this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;

        public override bool Equals(object obj) => obj is RectangleF r && this.Equals(r);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Width, this.Height);

        public override string ToString() => $"X:{this.X} Y:{this.Y} Width:{this.Width} Height:{this.Height}";
    }
}
