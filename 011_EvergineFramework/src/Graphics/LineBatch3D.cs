using System;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Batch used to draw 3D lines and shapes made of lines.
    /// </summary>
    public class LineBatch3D : LineBatch
    {
        private const int CircleResolution = 25;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineBatch3D"/> class.
        /// </summary>
        /// <param name="graphicsContext">Current graphics context.</param>
        /// <param name="renderLayerDescription">RenderLayer assigned for drawing.</param>
        public LineBatch3D(GraphicsContext graphicsContext, RenderLayerDescription renderLayerDescription)
            : base(graphicsContext, renderLayerDescription)
        {
        }

        /// <summary>
        /// Draws the twelve edges of a bounding box.
        /// </summary>
        public void DrawBoundingBox(BoundingBox boundingBox, Color color)
        {
            this.DrawCube(boundingBox.Min, boundingBox.Max, color);
        }

        /// <summary>
        /// Draws the twelve edges of the axis aligned box between min and max.
        /// </summary>
        public void DrawCube(Vector3 min, Vector3 max, Color color)
        {
            var corners = new Vector3[8];
            new BoundingBox(min, max).GetCorners(corners);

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
        /// Draws a point as a three axis cross of the given half size.
        /// </summary>
        public void DrawPoint(Vector3 point, float size, Color color)
        {
            Matrix4x4 identity = Matrix4x4.Identity;
            this.DrawPoint(ref point, ref identity, size, ref color);
        }

        /// <summary>
        /// Draws a point as a three axis cross placed by a transform.
        /// </summary>
        public void DrawPoint(ref Vector3 point, ref Matrix4x4 transform, float size, ref Color color)
        {
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 offset = axis == 0 ? Vector3.UnitX : axis == 1 ? Vector3.UnitY : Vector3.UnitZ;
                offset *= size;
                Vector3 start = Vector3.Transform(point - offset, transform);
                Vector3 end = Vector3.Transform(point + offset, transform);
                this.DrawLine(ref start, ref end, ref color);
            }
        }

        /// <summary>
        /// Draws the rectangle between min and max on the XY plane, placed by a transform.
        /// </summary>
        public void DrawRectangle(ref Vector3 min, ref Vector3 max, ref Matrix4x4 transform, ref Color color)
        {
            Vector3 a = Vector3.Transform(new Vector3(min.X, min.Y, min.Z), transform);
            Vector3 b = Vector3.Transform(new Vector3(max.X, min.Y, min.Z), transform);
            Vector3 c = Vector3.Transform(new Vector3(max.X, max.Y, max.Z), transform);
            Vector3 d = Vector3.Transform(new Vector3(min.X, max.Y, max.Z), transform);

            this.DrawLine(ref a, ref b, ref color);
            this.DrawLine(ref b, ref c, ref color);
            this.DrawLine(ref c, ref d, ref color);
            this.DrawLine(ref d, ref a, ref color);
        }

        /// <summary>
        /// Draws a circle on the XZ plane around center, placed by a transform.
        /// </summary>
        public void DrawCircle(ref Vector3 center, float radius, ref Matrix4x4 transform, ref Color color)
        {
            const float step = (float)(Math.PI * 2) / CircleResolution;
            Vector3 previous = Vector3.Transform(center + new Vector3(radius, 0, 0), transform);
            for (int i = 1; i <= CircleResolution; i++)
            {
                float angle = step * i;
                Vector3 current = Vector3.Transform(center + new Vector3((float)Math.Cos(angle) * radius, 0, (float)Math.Sin(angle) * radius), transform);
                this.DrawLine(ref previous, ref current, ref color);
                previous = current;
            }
        }
    }
}
