// Working replacement: polygon tessellation by ear clipping of each contour projected on its plane.
using System;
using System.Collections.Generic;

namespace LibTessDotNet
{
    /// <summary>
    /// Triangulates the contours added with <see cref="AddContour"/>. Each contour is a simple
    /// polygon in 3D; it is projected on the plane of its Newell normal and cut into triangles by
    /// ear clipping. Contours are triangulated one by one (they are not combined into holes).
    /// </summary>
    public class Tess
    {
        private const int Undef = -1;

        private readonly List<ContourVertex[]> contours = new List<ContourVertex[]>();

        /// <summary>
        /// When true, output polygons of zero area are left out.
        /// </summary>
        public bool NoEmptyPolygons { get; set; }

        /// <summary>
        /// The output vertices that <see cref="Elements"/> index.
        /// </summary>
        public ContourVertex[] Vertices { get; private set; }

        /// <summary>
        /// polySize vertex indices per element; unused slots hold -1.
        /// </summary>
        public int[] Elements { get; private set; }

        public int ElementCount { get; private set; }

        /// <summary>
        /// forceOrientation is ignored here, so each contour keeps the winding it was given.
        /// LibTessDotNet instead reverses a contour whose winding does not match a forced Clockwise
        /// or CounterClockwise orientation.
        /// </summary>
        public void AddContour(ContourVertex[] vertices, ContourOrientation forceOrientation)
        {
            this.contours.Add((ContourVertex[])vertices.Clone());
        }

        /// <summary>
        /// windingRule and elementType are ignored here, and every element is a triangle.
        /// LibTessDotNet uses the winding rule to decide which regions are inside, so overlapping
        /// contours can form holes. It also merges triangles into convex polygons of up to polySize
        /// vertices. With ConnectedPolygons it stores neighbour indices as well, and with
        /// BoundaryContours it outputs contours instead of polygons.
        /// </summary>
        public void Tessellate(WindingRule windingRule, ElementType elementType, int polySize)
        {
            var vertices = new List<ContourVertex>();
            var triangles = new List<int>();

            foreach (var contour in this.contours)
            {
                this.TriangulateContour(contour, vertices, triangles);
            }

            this.Vertices = vertices.ToArray();
            this.ElementCount = triangles.Count / 3;
            this.Elements = new int[this.ElementCount * polySize];
            for (int i = 0; i < this.ElementCount; i++)
            {
                for (int j = 0; j < polySize; j++)
                {
                    this.Elements[(i * polySize) + j] = j < 3 ? triangles[(i * 3) + j] : Undef;
                }
            }

            this.contours.Clear();
        }

        private void TriangulateContour(ContourVertex[] contour, List<ContourVertex> vertices, List<int> triangles)
        {
            // Drop repeated consecutive points, the closing one included.
            var points = new List<ContourVertex>();
            foreach (var v in contour)
            {
                if (points.Count == 0 || !Same(points[points.Count - 1].Position, v.Position))
                {
                    points.Add(v);
                }
            }

            while (points.Count > 1 && Same(points[0].Position, points[points.Count - 1].Position))
            {
                points.RemoveAt(points.Count - 1);
            }

            int n = points.Count;
            if (n < 3)
            {
                return;
            }

            // Newell normal; its largest component chooses the projection plane.
            double nx = 0, ny = 0, nz = 0;
            for (int i = 0; i < n; i++)
            {
                Vec3 a = points[i].Position;
                Vec3 b = points[(i + 1) % n].Position;
                nx += (double)(a.Y - b.Y) * (a.Z + b.Z);
                ny += (double)(a.Z - b.Z) * (a.X + b.X);
                nz += (double)(a.X - b.X) * (a.Y + b.Y);
            }

            double ax = Math.Abs(nx), ay = Math.Abs(ny), az = Math.Abs(nz);
            if (ax + ay + az == 0)
            {
                return;
            }

            var u = new double[n];
            var w = new double[n];
            for (int i = 0; i < n; i++)
            {
                Vec3 p = points[i].Position;
                if (az >= ax && az >= ay)
                {
                    u[i] = p.X;
                    w[i] = nz > 0 ? p.Y : -p.Y;
                }
                else if (ax >= ay)
                {
                    u[i] = p.Y;
                    w[i] = nx > 0 ? p.Z : -p.Z;
                }
                else
                {
                    u[i] = p.Z;
                    w[i] = ny > 0 ? p.X : -p.X;
                }
            }

            // With the sign flips above the contour runs counter-clockwise in (u, w).
            double minU = double.MaxValue, maxU = double.MinValue, minW = double.MaxValue, maxW = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                minU = Math.Min(minU, u[i]);
                maxU = Math.Max(maxU, u[i]);
                minW = Math.Min(minW, w[i]);
                maxW = Math.Max(maxW, w[i]);
            }

            double extent = Math.Max(maxU - minU, maxW - minW);
            double epsilon = extent * extent * 1e-12;

            int baseIndex = vertices.Count;
            vertices.AddRange(points);

            var remaining = new List<int>();
            for (int i = 0; i < n; i++)
            {
                remaining.Add(i);
            }

            while (remaining.Count > 3)
            {
                int count = remaining.Count;
                int ear = -1;
                int collinear = -1;
                int mostConvex = -1;
                double mostConvexCross = double.MinValue;

                for (int k = 0; k < count && ear < 0; k++)
                {
                    int i0 = remaining[(k + count - 1) % count];
                    int i1 = remaining[k];
                    int i2 = remaining[(k + 1) % count];
                    double cross = Cross(u, w, i0, i1, i2);

                    if (Math.Abs(cross) <= epsilon)
                    {
                        collinear = collinear < 0 ? k : collinear;
                        continue;
                    }

                    if (cross > mostConvexCross)
                    {
                        mostConvexCross = cross;
                        mostConvex = k;
                    }

                    if (cross < 0)
                    {
                        continue;
                    }

                    bool empty = true;
                    for (int m = 0; m < count && empty; m++)
                    {
                        int j = remaining[m];
                        if (j == i0 || j == i1 || j == i2)
                        {
                            continue;
                        }

                        if ((u[j] == u[i0] && w[j] == w[i0]) || (u[j] == u[i1] && w[j] == w[i1]) || (u[j] == u[i2] && w[j] == w[i2]))
                        {
                            continue;
                        }

                        empty = !InTriangle(u, w, i0, i1, i2, j, epsilon);
                    }

                    if (empty)
                    {
                        ear = k;
                    }
                }

                // No proper ear: cut a flat corner first, else the most convex one (a
                // self-crossing outline has no ear-only triangulation).
                int cut = ear >= 0 ? ear : (collinear >= 0 ? collinear : mostConvex);
                if (cut < 0)
                {
                    cut = 0;
                }

                this.Emit(remaining, cut, u, w, epsilon, baseIndex, triangles);
                remaining.RemoveAt(cut);
            }

            this.Emit(remaining, 1, u, w, epsilon, baseIndex, triangles);
        }

        private void Emit(List<int> remaining, int k, double[] u, double[] w, double epsilon, int baseIndex, List<int> triangles)
        {
            int count = remaining.Count;
            int i0 = remaining[(k + count - 1) % count];
            int i1 = remaining[k];
            int i2 = remaining[(k + 1) % count];

            if (this.NoEmptyPolygons && Math.Abs(Cross(u, w, i0, i1, i2)) <= epsilon)
            {
                return;
            }

            triangles.Add(baseIndex + i0);
            triangles.Add(baseIndex + i1);
            triangles.Add(baseIndex + i2);
        }

        private static double Cross(double[] u, double[] w, int a, int b, int c)
        {
            return ((u[b] - u[a]) * (w[c] - w[a])) - ((w[b] - w[a]) * (u[c] - u[a]));
        }

        private static bool InTriangle(double[] u, double[] w, int a, int b, int c, int p, double epsilon)
        {
            return Cross(u, w, a, b, p) >= -epsilon && Cross(u, w, b, c, p) >= -epsilon && Cross(u, w, c, a, p) >= -epsilon;
        }

        private static bool Same(Vec3 a, Vec3 b)
        {
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        }
    }
}
