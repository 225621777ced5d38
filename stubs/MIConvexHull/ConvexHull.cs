// Working replacement: incremental 3D convex hull of a point set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    /// <summary>
    /// A built hull: its faces and the input points that are hull vertices.
    /// </summary>
    public class ConvexHull<TVertex, TFace>
        where TVertex : IVertex
        where TFace : ConvexFace<TVertex, TFace>, new()
    {
        internal ConvexHull(IEnumerable<TVertex> points, IEnumerable<TFace> faces)
        {
            this.Points = points;
            this.Faces = faces;
        }

        public IEnumerable<TVertex> Points { get; }

        public IEnumerable<TFace> Faces { get; }
    }

    /// <summary>
    /// The outcome of <see cref="ConvexHull.Create{TVertex, TFace}"/>; <see cref="Result"/> is null
    /// when the points don't span a volume (fewer than four, or all on a plane within tolerance).
    /// </summary>
    public class ConvexHullCreationResult<TVertex, TFace>
        where TVertex : IVertex
        where TFace : ConvexFace<TVertex, TFace>, new()
    {
        internal ConvexHullCreationResult(ConvexHull<TVertex, TFace> result)
        {
            this.Result = result;
        }

        public ConvexHull<TVertex, TFace> Result { get; }
    }

    public static class ConvexHull
    {
        /// <summary>
        /// Builds the 3D convex hull of <paramref name="data"/>. A point closer to a face plane than
        /// <paramref name="tolerance"/> counts as lying on it.
        /// </summary>
        public static ConvexHullCreationResult<TVertex, TFace> Create<TVertex, TFace>(IList<TVertex> data, double tolerance = 1e-10)
            where TVertex : IVertex
            where TFace : ConvexFace<TVertex, TFace>, new()
        {
            int[] faces = Build(data.Select(v => v.Position).ToArray(), tolerance);
            if (faces == null)
            {
                return new ConvexHullCreationResult<TVertex, TFace>(null);
            }

            var hullFaces = new List<TFace>();
            var used = new bool[data.Count];
            for (int f = 0; f < faces.Length; f += 3)
            {
                hullFaces.Add(new TFace { Vertices = new[] { data[faces[f]], data[faces[f + 1]], data[faces[f + 2]] } });
                used[faces[f]] = used[faces[f + 1]] = used[faces[f + 2]] = true;
            }

            var points = data.Where((v, i) => used[i]).ToList();
            return new ConvexHullCreationResult<TVertex, TFace>(new ConvexHull<TVertex, TFace>(points, hullFaces));
        }

        /// <summary>
        /// Returns the hull triangles as index triples, or null for degenerate input.
        /// </summary>
        private static int[] Build(double[][] p, double tolerance)
        {
            int n = p.Length;
            if (n < 4)
            {
                return null;
            }

            // Initial tetrahedron: two far points, the point farthest from their line, the point
            // farthest from their plane.
            int i0 = 0;
            for (int i = 1; i < n; i++)
            {
                if (p[i][0] < p[i0][0])
                {
                    i0 = i;
                }
            }

            int i1 = ArgMax(n, i => Length(Sub(p[i], p[i0])));
            int i2 = ArgMax(n, i => Length(Cross(Sub(p[i1], p[i0]), Sub(p[i], p[i0]))));
            double[] baseNormal = Cross(Sub(p[i1], p[i0]), Sub(p[i2], p[i0]));
            if (Length(Sub(p[i1], p[i0])) <= tolerance || Length(baseNormal) <= tolerance * Length(Sub(p[i1], p[i0])))
            {
                return null;
            }

            Normalize(baseNormal);
            int i3 = ArgMax(n, i => Math.Abs(Dot(baseNormal, Sub(p[i], p[i0]))));
            double height = Dot(baseNormal, Sub(p[i3], p[i0]));
            if (Math.Abs(height) <= tolerance)
            {
                return null;
            }

            var faces = new List<Face>();
            if (height > 0)
            {
                faces.Add(new Face(p, i0, i2, i1));
                faces.Add(new Face(p, i0, i1, i3));
                faces.Add(new Face(p, i1, i2, i3));
                faces.Add(new Face(p, i2, i0, i3));
            }
            else
            {
                faces.Add(new Face(p, i0, i1, i2));
                faces.Add(new Face(p, i0, i3, i1));
                faces.Add(new Face(p, i1, i3, i2));
                faces.Add(new Face(p, i2, i3, i0));
            }

            for (int i = 0; i < n; i++)
            {
                if (i == i0 || i == i1 || i == i2 || i == i3)
                {
                    continue;
                }

                var visible = faces.Where(f => f.Distance(p[i]) > tolerance).ToList();
                if (visible.Count == 0)
                {
                    continue;
                }

                // Horizon: edges of visible faces whose opposite edge belongs to no visible face.
                var visibleEdges = new HashSet<(int, int)>();
                foreach (var f in visible)
                {
                    visibleEdges.Add((f.A, f.B));
                    visibleEdges.Add((f.B, f.C));
                    visibleEdges.Add((f.C, f.A));
                }

                faces.RemoveAll(f => visible.Contains(f));
                foreach (var (a, b) in visibleEdges)
                {
                    if (!visibleEdges.Contains((b, a)))
                    {
                        faces.Add(new Face(p, a, b, i));
                    }
                }
            }

            return faces.SelectMany(f => new[] { f.A, f.B, f.C }).ToArray();
        }

        private static int ArgMax(int n, Func<int, double> value)
        {
            int best = 0;
            double bestValue = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                double v = value(i);
                if (v > bestValue)
                {
                    bestValue = v;
                    best = i;
                }
            }

            return best;
        }

        private static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };

        private static double[] Cross(double[] a, double[] b) => new[]
        {
            (a[1] * b[2]) - (a[2] * b[1]),
            (a[2] * b[0]) - (a[0] * b[2]),
            (a[0] * b[1]) - (a[1] * b[0]),
        };

        private static double Dot(double[] a, double[] b) => (a[0] * b[0]) + (a[1] * b[1]) + (a[2] * b[2]);

        private static double Length(double[] a) => Math.Sqrt(Dot(a, a));

        private static void Normalize(double[] a)
        {
            double length = Length(a);
            a[0] /= length;
            a[1] /= length;
            a[2] /= length;
        }

        /// <summary>
        /// A hull triangle A, B, C (counter-clockwise seen from outside) with its unit normal.
        /// </summary>
        private sealed class Face
        {
            private readonly double[] origin;
            private readonly double[] normal;

            public Face(double[][] p, int a, int b, int c)
            {
                this.A = a;
                this.B = b;
                this.C = c;
                this.origin = p[a];
                this.normal = Cross(Sub(p[b], p[a]), Sub(p[c], p[a]));
                Normalize(this.normal);
            }

            public int A { get; }

            public int B { get; }

            public int C { get; }

            /// <summary>
            /// Signed distance of a point from the face plane, positive outside.
            /// </summary>
            public double Distance(double[] point) => Dot(this.normal, Sub(point, this.origin));
        }
    }
}
