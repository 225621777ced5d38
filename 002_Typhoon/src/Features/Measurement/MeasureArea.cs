/*
 * Keeps the edge lines and area label of a polygon measurement and computes its filled area. Lines
 * are pooled: CheckCreateLine adds one while there are no more lines than points minus one.
 * UpdateMesureLines gives each placed point one line, the last ending at the cursor or, when
 * closed, back at point 0. Triangulate tessellates the placed points with LibTessDotNet, returns
 * an unindexed triangle list and stores the summed area, which the label shows in the unit
 * ChangeUnit selects. CreateTextMesh must run before UpdateMesureLines is called with isClosed
 * true, as the label transforms it caches are used there.
 */
using Evergine.Common.Graphics;
using Evergine.Components.Fonts;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Prefabs;
using Evergine.Mathematics;
using LibTessDotNet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Typhoon.Features.Measurement
{
    /// <summary>
    /// Manages a set of lines forming a polygon area, computes triangulated fill and text.
    /// </summary>
    public class MeasureArea
    {
        /// <summary>
        /// Base label scale, multiplied each frame by the camera-dependent factor from
        /// GetScaleByPos.
        /// </summary>
        public float TextSize = 0.1f;
        /// <summary>
        /// Sum of the kept triangle areas from the last Triangulate call; GetConvertedAreaText
        /// treats it as square meters.
        /// </summary>
        public float TotalArea { get; private set; }

        private List<MeasureLine> measureLines = new List<MeasureLine>();
        private Units currentUnit;

        /// <summary>
        /// Cached from the last CreateTextMesh call and pointing into that label instance.
        /// </summary>
        private Transform3D textTransform;
        private Transform3D backgroundTransform;
        private Text3DMesh textMesh;

        /// <summary>
        /// Resets all created lines for the area.
        /// </summary>
        public void Reset()
        {
            foreach (MeasureLine line in this.measureLines)
            {
                line.Reset();
            }
        }

        public void ChangeUnit()
        {
            Array values = Enum.GetValues(typeof(Units));
            // Steps to the next value and wraps back to the first; GetValue is positional, so this
            // relies on the values being numbered 0, 1, 2 in declaration order.
            int index = ((int)this.currentUnit + 1) % values.Length;

            this.currentUnit = (Units)values.GetValue(index);
        }

        /// <summary>
        /// Updates polygon edge lines from a set of points.
        /// </summary>
        /// <param name="measurePoints">Measure points, one per vertex in order.</param>
        /// <param name="isClosed">Whether to close the polygon back to point 0.</param>
        public void UpdateMesureLines(List<MeasurePoint> measurePoints, bool isClosed, Vector3 position, bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition)
        {
            // Needs more points than placed ones, since measurePoints[index + 1] is read for the
            // last placed point, and at least placedCount lines; three placed points give p0-p1,
            // p1-p2 and p2-cursor.
            int placedCount = measurePoints.Count(p => p.IsPlaced);

            for (int index = 0; index < placedCount; index++)
            {
                MeasurePoint start = measurePoints[index];
                MeasurePoint end = measurePoints[index + 1];
                MeasureLine line = this.measureLines[index];

                line.ShowEntity(true);
                line.UpdateLine(start.Position, end.IsPlaced ? end.Position : position, isOrtho, cameraProjection, cameraPosition);
            }

            // Closing rewrites the last line, so the edge that followed the cursor becomes last
            // point to p0.
            if (isClosed)
            {
                MeasurePoint start = measurePoints[placedCount - 1];
                MeasureLine line = this.measureLines[placedCount - 1];
                line.ShowEntity(true);
                line.UpdateLine(start.Position, measurePoints[0].Position, isOrtho, cameraProjection, cameraPosition);
            }

            // Pooled lines beyond the placed count are hidden.
            for (int i = placedCount; i < this.measureLines.Count; i++)
            {
                this.measureLines[i].ShowEntity(false);
            }

            if (isClosed)
            {
                // The label sits at the plain average of the first placed positions, e.g. (0,0,0),
                // (2,0,0) and (0,2,0) give (2/3, 2/3, 0).
                Vector3 centerPoint = Vector3.Zero;

                int total = measurePoints.Where(p => p.IsPlaced).Count();

                for (int index = 0; index < total; index++)
                {
                    centerPoint += measurePoints[index].Position;
                }

                centerPoint /= total;
                this.textTransform.Position = centerPoint;
                this.textTransform.Scale = Vector3.One * this.TextSize * this.GetScaleByPos(isOrtho, cameraProjection, cameraPosition, centerPoint);

                // Shows the TotalArea from the last Triangulate, so the value is as current as the
                // last fill build.
                this.textMesh.Text = this.GetConvertedAreaText(this.TotalArea);
                Vector2 textSize = this.textMesh.TextSize;

                // Background is 1.5 times the text extent in X and Y with depth 1; Math.Abs keeps
                // the scale positive if a text size component is negative.
                this.backgroundTransform.LocalScale = (Vector3.UnitX * Math.Abs(textSize.X) * 1.5f) + (Vector3.UnitY * Math.Abs(textSize.Y) * 1.5f) + Vector3.UnitZ;
            }
        }

        /// <summary>
        /// Converts polygon area stored in square meters into the currently selected display unit.
        /// Selects between meters m², inches in² or feet ft² based on the current unit setting.
        /// </summary>
        public string GetConvertedAreaText(float areaInSquareMeters)
        {
            var format = CultureInfo.InvariantCulture;

            float displayArea;
            string unitLabel;

            switch (this.currentUnit)
            {
                // Any unlisted unit falls through to square meters.
                case Units.Meters:
                default:
                    displayArea = areaInSquareMeters;
                    unitLabel = "m2";
                    break;

                case Units.Inches:
                    // 1 m is 39.3701 in, so square meters scale by its square, about 1550.0; 2 m2
                    // shows as 3100.01 in2.
                    displayArea = areaInSquareMeters * 39.3701f * 39.3701f;
                    unitLabel = "in2";
                    break;

                case Units.Feets:
                    // 1 m is 3.28084 ft, squared about 10.7639; 2 m2 shows as 21.53 ft2.
                    displayArea = areaInSquareMeters * 3.28084f * 3.28084f;
                    unitLabel = "ft2";
                    break;
            }
            StringBuilder stringBuilder = new StringBuilder();
            // Two decimals with the invariant culture, so the decimal separator is a period on
            // every system.
            stringBuilder.Append(displayArea.ToString("F2", format));
            stringBuilder.Append(" ");
            stringBuilder.Append(unitLabel);
            return stringBuilder.ToString();
        }

        public void CheckCreateLine(List<MeasurePoint> measurePoints, Prefab linePrefab, Prefab textPrefab, Entity owner)
        {
            // Adds at most one line per call; called once after each point is added, this keeps as
            // many lines as points.
            if (this.measureLines.Count <= measurePoints.Count - 1)
            {
                MeasureLine newLine = new MeasureLine(false);
                newLine.CreateMeasureLine(linePrefab, textPrefab, owner);
                this.measureLines.Add(newLine);
            }
        }

        /// <summary>
        /// Tessellates the placed points into a triangle list and stores the total area.
        /// </summary>
        /// <param name="points">Polygon points in order; only placed points are used.</param>
        public void Triangulate(List<MeasurePoint> points, out Vector3[] vectors, out ushort[] indices)
        {
            var tess = new Tess();

            // Only placed points form the single contour, in list order, using their full 3D
            // positions.
            List<MeasurePoint> measurePoints = points.Where(p => p.IsPlaced).ToList();
            int count = measurePoints.Count;

            var contour = new ContourVertex[count];

            for (int i = 0; i < count; i++)
            {
                Vector3 v = measurePoints[i].Position;
                contour[i].Position = new LibTessDotNet.Vec3(v.X, v.Y, v.Z);
            }

            // NoEmptyPolygons drops zero-area output; NonZero winding with polygon size 3 gives
            // triangles, and Elements holds three vertex indices per triangle.
            tess.NoEmptyPolygons = true;
            tess.AddContour(contour, ContourOrientation.Original);
            tess.Tessellate(WindingRule.NonZero, LibTessDotNet.ElementType.Polygons, 3);

            int triangleCount = tess.ElementCount;
            int vertexCount = triangleCount * 3;
            vectors = new Vector3[vertexCount];
            indices = new ushort[vertexCount];
            float totalArea = 0f;

            for (int i = 0; i < triangleCount; i++)
            {
                int elementOffset = i * 3;
                int index0 = tess.Elements[elementOffset];
                int index1 = tess.Elements[elementOffset + 1];
                int index2 = tess.Elements[elementOffset + 2];

                Vec3 v0 = tess.Vertices[index0].Position;
                Vec3 v1 = tess.Vertices[index1].Position;
                Vec3 v2 = tess.Vertices[index2].Position;

                var p0 = new Vector3(v0.X, v0.Y, v0.Z);
                var p1 = new Vector3(v1.X, v1.Y, v1.Z);
                var p2 = new Vector3(v2.X, v2.Y, v2.Z);

                // Half the cross product length is the triangle area; (0,0,0), (2,0,0), (0,2,0)
                // give 0.5 * 4 = 2.
                float triangleArea = 0.5f * Vector3.Cross(p1 - p0, p2 - p0).Length();

                // Triangles under 0.0001 are left out of the total, and their slots keep default
                // values, zero positions and indices 0,0,0, which draw nothing.
                if (triangleArea < 0.0001f)
                {
                    continue;
                }

                totalArea += triangleArea;

                // Vertices are not shared, so slot k holds vertex k and index k; indices are cast
                // to ushort and must stay below 65536.
                vectors[elementOffset] = p0;
                vectors[elementOffset + 1] = p1;
                vectors[elementOffset + 2] = p2;
                indices[elementOffset] = (ushort)elementOffset;
                indices[elementOffset + 1] = (ushort)(elementOffset + 1);
                indices[elementOffset + 2] = (ushort)(elementOffset + 2);
            }

            this.TotalArea = totalArea;
        }

        public void CreateTextMesh(Prefab textPrefab, Entity parent)
        {
            // Creates a new label on each call and repoints the cached transforms and text mesh at
            // it, finding the parts by the tags measureTextContent and measureTextBackground.
            Entity textEntity = textPrefab.Instantiate();

            this.textTransform = textEntity.FindComponent<Transform3D>();
            this.textMesh = textEntity.FindComponentInChildren<Text3DMesh>(tag: "measureTextContent");
            this.backgroundTransform = textEntity.FindComponentInChildren<Transform3D>(tag: "measureTextBackground");
            parent.AddChild(textEntity);
        }

        private float GetScaleByPos(bool isOrtho, Matrix4x4 cameraProjection, Vector3 cameraPosition, Vector3 position)
        {
            float cameraDistance = 1;

            if (isOrtho)
            {
                // For an orthographic projection M22 is inversely proportional to the view height,
                // so zooming out lowers M22 and enlarges the label.
                cameraDistance = 0.5f / cameraProjection.M22;
            }
            else
            {
                // Perspective: the factor grows with distance; 10 units away gives 10 / 5 = 2, a
                // final scale of 0.2 with the default TextSize.
                float distanceMeters = Vector3.Distance(cameraPosition, position);
                float textSizeMeters = 5f;
                cameraDistance = distanceMeters / textSizeMeters;
            }

            return cameraDistance;
        }
    }
}
