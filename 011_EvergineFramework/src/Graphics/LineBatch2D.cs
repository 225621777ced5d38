using System;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Batch used to draw 2D lines and shapes made of lines.
    /// </summary>
    public class LineBatch2D : LineBatch
    {
        private const int SphereResolution = 25;
        private const int SphereLineCount = SphereResolution * 3;
        private const float TwoPI = (float)(Math.PI * 2);
        private static Vector2[] unitCircle;

        /// <summary>
        /// This is the largest number of primitives that can go into one draw call.
        /// </summary>
        private const int MaxPrimitivePerDraw = 65535;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineBatch2D"/> class.
        /// </summary>
        /// <param name="graphicsContext">Current graphics context.</param>
        /// <param name="renderLayerDescription">RenderLayer assigned for drawing.</param>
        public LineBatch2D(GraphicsContext graphicsContext, RenderLayerDescription renderLayerDescription)
            : base(graphicsContext, renderLayerDescription)
        {
        }

        /// <summary>
        /// Draws a 2D line betweeen two points.
        /// </summary>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="color">The line color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public unsafe void DrawLine(ref Vector2 startPoint, ref Vector2 endPoint, ref Color color, float drawOrder)
        {
            if (this.vertexCount == this.capacity)
            {
                // The buffer doubles whenever it is full, so adding lines stays cheap over time.
                // It is checked before writing two vertices, which relies on the capacity staying
                // even.
                this.RefreshBufferCapacity(this.capacity * 2);
            }

            this.IsEnabled = true;
            this.Dirty = true;

            this.currentDataPtr->Position.X = startPoint.X;
            this.currentDataPtr->Position.Y = startPoint.Y;
            // The Z value holds the draw order, so lines are layered by depth.
            this.currentDataPtr->Position.Z = drawOrder;
            this.currentDataPtr->Color = color;
            this.currentDataPtr++;

            this.currentDataPtr->Position.X = endPoint.X;
            this.currentDataPtr->Position.Y = endPoint.Y;
            this.currentDataPtr->Position.Z = drawOrder;
            this.currentDataPtr->Color = color;
            this.currentDataPtr++;

            this.vertexCount += 2;
        }

        /// <summary>
        /// Draws a 2D triangle.
        /// </summary>
        /// <param name="a">The first point.</param>
        /// <param name="b">The second point.</param>
        /// <param name="c">The third point.</param>
        /// <param name="color">The color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawTriangle(Vector2 a, Vector2 b, Vector2 c, Color color, float drawOrder)
        {
            this.DrawTriangle(ref a, ref b, ref c, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a 2D triangle.
        /// </summary>
        /// <param name="a">The first point.</param>
        /// <param name="b">The second point.</param>
        /// <param name="c">The third point.</param>
        /// <param name="color">The color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawTriangle(ref Vector2 a, ref Vector2 b, ref Vector2 c, ref Color color, float drawOrder)
        {
            this.DrawLine(ref a, ref b, ref color, drawOrder);
            this.DrawLine(ref b, ref c, ref color, drawOrder);
            this.DrawLine(ref c, ref a, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a rectangle.
        /// </summary>
        /// <param name="min">The min corner.</param>
        /// <param name="max">The max corner.</param>
        /// <param name="color">The color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawRectangle(Vector2 min, Vector2 max, Color color, float drawOrder)
        {
            this.DrawRectangle(ref min, ref max, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a rectangle.
        /// </summary>
        /// <param name="min">The min corner.</param>
        /// <param name="max">The max corner.</param>
        /// <param name="color">The color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawRectangle(ref Vector2 min, ref Vector2 max, ref Color color, float drawOrder)
        {
            Vector2 topLeft;
            topLeft.X = min.X;
            topLeft.Y = max.Y;

            Vector2 bottomRight;
            bottomRight.X = max.X;
            bottomRight.Y = min.Y;

            this.DrawLine(ref min, ref bottomRight, ref color, drawOrder);
            this.DrawLine(ref bottomRight, ref max, ref color, drawOrder);
            this.DrawLine(ref max, ref topLeft, ref color, drawOrder);
            this.DrawLine(ref topLeft, ref min, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a bounding box.
        /// </summary>
        /// <param name="boundingBox">The bounding box.</param>
        /// <param name="color">The color.</param>
        public void DrawBoundingBox(BoundingBox boundingBox, Color color)
        {
            var corners = new Vector3[8];
            boundingBox.GetCorners(corners);

            // These calls use the base three-dimensional overload, so each box corner is kept with
            // its own Z.
            this.DrawLine(ref corners[0], ref corners[1], ref color);
            this.DrawLine(ref corners[1], ref corners[2], ref color);
            this.DrawLine(ref corners[2], ref corners[3], ref color);
            this.DrawLine(ref corners[3], ref corners[0], ref color);
            this.DrawLine(ref corners[4], ref corners[5], ref color);
            this.DrawLine(ref corners[5], ref corners[6], ref color);
            this.DrawLine(ref corners[6], ref corners[7], ref color);
            this.DrawLine(ref corners[7], ref corners[4], ref color);
            this.DrawLine(ref corners[0], ref corners[4], ref color);
            this.DrawLine(ref corners[1], ref corners[5], ref color);
            this.DrawLine(ref corners[2], ref corners[6], ref color);
            this.DrawLine(ref corners[3], ref corners[7], ref color);
        }

        /// <summary>
        /// Draws a rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="color">The color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawRectangle(RectangleF rectangle, Color color, float drawOrder)
        {
            this.DrawRectangle(ref rectangle, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a rectangle.
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        /// <param name="color">The color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawRectangle(ref RectangleF rectangle, ref Color color, float drawOrder)
        {
            Vector2 topLeft;
            topLeft.X = rectangle.Left;
            topLeft.Y = rectangle.Top;

            Vector2 topRight;
            topRight.X = rectangle.Right;
            topRight.Y = rectangle.Top;

            Vector2 bottomRight;
            bottomRight.X = rectangle.Right;
            bottomRight.Y = rectangle.Bottom;

            Vector2 bottomLeft;
            bottomLeft.X = rectangle.Left;
            bottomLeft.Y = rectangle.Bottom;

            this.DrawLine(ref topLeft, ref topRight, ref color, drawOrder);
            this.DrawLine(ref topRight, ref bottomRight, ref color, drawOrder);
            this.DrawLine(ref bottomRight, ref bottomLeft, ref color, drawOrder);
            this.DrawLine(ref bottomLeft, ref topLeft, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a point.
        /// </summary>
        /// <param name="point">Point position.</param>
        /// <param name="size">Size.</param>
        /// <param name="color">Color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawPoint(Vector2 point, float size, Color color, float drawOrder)
        {
            this.DrawPoint(ref point, size, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a point.
        /// </summary>
        /// <param name="point">Point position.</param>
        /// <param name="size">Size.</param>
        /// <param name="color">Color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawPoint(ref Vector2 point, float size, ref Color color, float drawOrder)
        {
            Vector2 pointLeft;
            pointLeft.X = point.X - size;
            pointLeft.Y = point.Y;

            Vector2 pointRight;
            pointRight.X = point.X + size;
            pointRight.Y = point.Y;

            Vector2 pointTop;
            pointTop.X = point.X;
            // Subtracting from Y moves the point up only if Y points down; either way the result
            // is a cross two sizes wide.
            pointTop.Y = point.Y - size;

            Vector2 pointBottom;
            pointBottom.X = point.X;
            pointBottom.Y = point.Y + size;

            this.DrawLine(ref pointLeft, ref pointRight, ref color, drawOrder);
            this.DrawLine(ref pointTop, ref pointBottom, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawCircle(Vector2 center, float radius, Color color, float drawOrder)
        {
            this.DrawCircle(ref center, radius, ref color, drawOrder);
        }

        /// <summary>
        /// Draws a circle.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="color">The color.</param>
        /// <param name="drawOrder">The horizontal order for drawing.</param>
        public void DrawCircle(ref Vector2 center, float radius, ref Color color, float drawOrder)
        {
            if (unitCircle == null)
            {
                InitializeCircle();
            }

            // Only the first SphereResolution pairs of the table are used: 25 segments that close
            // the circle.
            for (int i = 1, count = SphereResolution * 2; i < count; i += 2)
            {
                Vector2 startPoint = (unitCircle[i - 1] * radius) + center;
                Vector2 endPoint = (unitCircle[i] * radius) + center;
                this.DrawLine(ref startPoint, ref endPoint, ref color, drawOrder);
            }
        }

        private static void InitializeCircle()
        {
            // The array holds two points for each segment. The loop fills only as many entries as
            // its float step allows, which is 25 pairs here.
            unitCircle = new Vector2[SphereLineCount * 2];

            const float DegreeIncrement = TwoPI / SphereResolution;

            int index = 0;
            for (float theta = 0.0f; theta < TwoPI; theta += DegreeIncrement)
            {
                unitCircle[index++] = new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));
                unitCircle[index++] = new Vector2((float)Math.Cos(theta + DegreeIncrement), (float)Math.Sin(theta + DegreeIncrement));
            }
        }

        /// <inheritdoc/>
        public override void Collect(DrawContext drawContext)
        {
            base.Collect(drawContext);

            if (drawContext is CameraDrawContext cameraDrawContext)
            {
                float w = cameraDrawContext.FrameBuffer.Width;
                float h = cameraDrawContext.FrameBuffer.Height;

                // This maps pixel coordinates to clip space with Y pointing down. For a width of
                // 800, x = 800 maps to 1.
                Vector3 scale = new Vector3(2.0f / w, -2.0f / h, 1.0f);
                Vector3 position = new Vector3(-1, 1, 0);
                Matrix4x4.CreateFromTS(ref position, ref scale, out Matrix4x4 scaleTranslation);
                // Multiplying by the inverse view-projection turns the pixel-space lines into
                // world space, so the camera's own transform cancels out when they are drawn.
                Matrix4x4 bake = scaleTranslation * cameraDrawContext.Camera.ViewProjectionInverse;
                this.transform = bake;
            }
        }
    }
}
