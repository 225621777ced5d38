// Working replacement: integer rectangle (X, Y, Width, Height), written from its callers.
using System.Runtime.InteropServices;

namespace Evergine.Mathematics
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public bool Equals(Rectangle other) => this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;

        public override bool Equals(object obj) => obj is Rectangle r && this.Equals(r);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Width, this.Height);

        public override string ToString() => $"X:{this.X} Y:{this.Y} Width:{this.Width} Height:{this.Height}";
    }
}
