// Plain stand-in: collision shapes of the physics engine; ray and sweep tests against them are computed for real.
using System;
using System.Collections.Generic;
using Evergine.Mathematics;

namespace BulletSharp
{
    internal struct ShapeHit
    {
        public double Fraction;
        public V3d Normal;
        public V3d Point;
        public int ShapePart;
        public int TriangleIndex;
    }

    internal delegate void HitSink(ref ShapeHit hit);

    public abstract class CollisionShape : IDisposable
    {
        private Vector3 localScaling = Vector3.One;

        public object UserObject { get; set; }

        public virtual float Margin { get; set; } = 0.04f;

        public virtual Vector3 LocalScaling
        {
            get => this.localScaling;
            set => this.localScaling = value;
        }

        internal V3d Scaling => new V3d(this.localScaling);

        public bool IsDisposed { get; private set; }

        public virtual bool IsConvex => false;

        public bool IsCompound => this is CompoundShape;

        public bool IsConcave => this is ConcaveShape;

        /// <summary>
        /// Every shape is treated as a solid box filling its local bounds; Bullet uses this box
        /// formula only for boxes and has its own formula for other shapes, such as 0.4 · mass ·
        /// radius² for a sphere.
        /// </summary>
        public Vector3 CalculateLocalInertia(float mass)
        {
            this.GetAabb(Affine.Identity, out var min, out var max);
            var e = max - min;
            return new Vector3(
                (float)(mass / 12.0 * ((e.Y * e.Y) + (e.Z * e.Z))),
                (float)(mass / 12.0 * ((e.X * e.X) + (e.Z * e.Z))),
                (float)(mass / 12.0 * ((e.X * e.X) + (e.Y * e.Y))));
        }

        public void GetAabb(Matrix4x4 transform, out Vector3 aabbMin, out Vector3 aabbMax)
        {
            this.GetAabb(Affine.From(transform), out var min, out var max);
            aabbMin = min.ToVector3();
            aabbMax = max.ToVector3();
        }

        /// <summary>
        /// Only sets the flag; BulletSharp's Dispose also releases the native shape.
        /// </summary>
        public void Dispose()
        {
            this.IsDisposed = true;
        }

        internal abstract void GetAabb(Affine t, out V3d min, out V3d max);

        internal abstract void RayTest(Affine world, V3d from, V3d to, HitSink sink);

        internal abstract void SweepTest(ConvexShape cast, Affine castFrom, V3d delta, Affine world, HitSink sink);

        internal static double Tolerance(V3d a, V3d b) => 1e-7 * (1 + Math.Max(a.Length, b.Length));
    }

    public abstract class ConvexShape : CollisionShape
    {
        public override bool IsConvex => true;

        /// <summary>
        /// Farthest point of the (scaled) shape along a local direction.
        /// </summary>
        internal abstract V3d SupportLocal(V3d dir);

        internal SupportFunc WorldSupport(Affine t) => d => t.Point(this.SupportLocal(t.DirToLocal(d)));

        internal override void GetAabb(Affine t, out V3d min, out V3d max)
        {
            var s = this.WorldSupport(t);
            min = new V3d(s(new V3d(-1, 0, 0)).X, s(new V3d(0, -1, 0)).Y, s(new V3d(0, 0, -1)).Z);
            max = new V3d(s(new V3d(1, 0, 0)).X, s(new V3d(0, 1, 0)).Y, s(new V3d(0, 0, 1)).Z);
        }

        internal override void RayTest(Affine world, V3d from, V3d to, HitSink sink)
        {
            var support = this.WorldSupport(world);
            if (Gjk.Cast(support, support, from, to - from, 1, Tolerance(from, to), out double lambda, out V3d n, out V3d point) && n.LengthSq > 0)
            {
                var hit = new ShapeHit { Fraction = lambda, Normal = n.Normalized(), Point = from + ((to - from) * lambda), ShapePart = -1, TriangleIndex = -1 };
                sink(ref hit);
            }
        }

        internal override void SweepTest(ConvexShape cast, Affine castFrom, V3d delta, Affine world, HitSink sink)
        {
            ConvexSweep(cast.WorldSupport(castFrom), this.WorldSupport(world), castFrom.T, world.T, delta, -1, sink);
        }

        internal static void ConvexSweep(SupportFunc a, SupportFunc b, V3d aCenter, V3d bCenter, V3d delta, int triangleIndex, HitSink sink)
        {
            SupportFunc c = d => b(d) - a(-d);
            if (Gjk.Cast(c, b, V3d.Zero, delta, 1, Tolerance(aCenter, bCenter), out double lambda, out V3d n, out V3d point) && n.LengthSq > 0)
            {
                var hit = new ShapeHit { Fraction = lambda, Normal = n.Normalized(), Point = point, ShapePart = -1, TriangleIndex = triangleIndex };
                sink(ref hit);
            }
        }
    }

    public abstract class ConvexInternalShape : ConvexShape
    {
        public Vector3 ImplicitShapeDimensions { get; set; }
    }

    public abstract class PolyhedralConvexShape : ConvexInternalShape
    {
        public bool IsInsideRef(ref Vector3 point, float tolerance)
        {
            SupportFunc s = this.SupportLocal;
            var p = new V3d(point);
            return Gjk.Cast(s, s, p, V3d.Zero, 1, Math.Max(tolerance, Tolerance(p, p)), out _, out _, out _);
        }
    }

    public class BoxShape : PolyhedralConvexShape
    {
        public BoxShape(Vector3 boxHalfExtents)
        {
            this.ImplicitShapeDimensions = boxHalfExtents - new Vector3(this.Margin);
        }

        public BoxShape(float boxHalfExtent)
            : this(new Vector3(boxHalfExtent))
        {
        }

        /// <summary>
        /// Setting Margin on this stub moves this outer size, because ImplicitShapeDimensions stays
        /// fixed; Bullet's box instead shifts its inner dimensions so that the outer size is kept.
        /// </summary>
        public Vector3 HalfExtentsWithMargin => this.ImplicitShapeDimensions + new Vector3(this.Margin);

        public override Vector3 LocalScaling
        {
            get => base.LocalScaling;
            set
            {
                // The implicit dimensions carry the scaling, as the native box does.
                var old = base.LocalScaling;
                var withMargin = this.ImplicitShapeDimensions + new Vector3(this.Margin);
                this.ImplicitShapeDimensions = (withMargin / old * value) - new Vector3(this.Margin);
                base.LocalScaling = value;
            }
        }

        internal override V3d SupportLocal(V3d d)
        {
            var h = new V3d(this.HalfExtentsWithMargin);
            return new V3d(d.X >= 0 ? h.X : -h.X, d.Y >= 0 ? h.Y : -h.Y, d.Z >= 0 ? h.Z : -h.Z);
        }
    }

    public class SphereShape : ConvexInternalShape
    {
        private float radius;

        /// <summary>
        /// Margin keeps the 0.04 default here, while Bullet sets a sphere's margin to its radius.
        /// </summary>
        public SphereShape(float radius)
        {
            this.radius = radius;
        }

        public float Radius => this.radius * this.LocalScaling.X;

        /// <summary>
        /// Only the radius changes; Bullet also sets the margin to the new radius.
        /// </summary>
        public void SetUnscaledRadius(float radius)
        {
            this.radius = radius;
        }

        internal override V3d SupportLocal(V3d d)
        {
            var n = d.Normalized();
            return n.LengthSq > 0 ? n * this.Radius : new V3d(this.Radius, 0, 0);
        }
    }

    public class CapsuleShape : ConvexInternalShape
    {
        public CapsuleShape(float radius, float height)
        {
            this.ImplicitShapeDimensions = new Vector3(radius, 0.5f * height, radius);
        }

        public float Radius => this.ImplicitShapeDimensions.X * this.LocalScaling.X;

        public float HalfHeight => this.ImplicitShapeDimensions.Y * this.LocalScaling.Y;

        internal override V3d SupportLocal(V3d d)
        {
            var n = d.Normalized();
            return (n * this.Radius) + new V3d(0, d.Y >= 0 ? this.HalfHeight : -this.HalfHeight, 0);
        }
    }

    public class CylinderShape : ConvexInternalShape
    {
        public CylinderShape(float halfExtentX, float halfExtentY, float halfExtentZ)
        {
            this.ImplicitShapeDimensions = new Vector3(halfExtentX, halfExtentY, halfExtentZ) - new Vector3(this.Margin);
        }

        public override Vector3 LocalScaling
        {
            get => base.LocalScaling;
            set
            {
                var old = base.LocalScaling;
                var withMargin = this.ImplicitShapeDimensions + new Vector3(this.Margin);
                this.ImplicitShapeDimensions = (withMargin / old * value) - new Vector3(this.Margin);
                base.LocalScaling = value;
            }
        }

        /// <summary>
        /// The cross-section is an ellipse with half-axes X and Z, whereas Bullet's Y-axis cylinder
        /// takes its radius from the X extent alone, so results differ when X and Z differ.
        /// </summary>
        internal override V3d SupportLocal(V3d d)
        {
            var h = new V3d(this.ImplicitShapeDimensions) + new V3d(this.Margin, this.Margin, this.Margin);
            double len = Math.Sqrt((h.X * h.X * d.X * d.X) + (h.Z * h.Z * d.Z * d.Z));
            double x = len > 0 ? h.X * h.X * d.X / len : h.X;
            double z = len > 0 ? h.Z * h.Z * d.Z / len : 0;
            return new V3d(x, d.Y >= 0 ? h.Y : -h.Y, z);
        }
    }

    public class ConeShape : ConvexInternalShape
    {
        public ConeShape(float radius, float height)
        {
            this.Radius = radius;
            this.Height = height;
        }

        public float Radius { get; set; }

        public float Height { get; set; }

        internal override V3d SupportLocal(V3d d)
        {
            var s = this.Scaling;
            double r = this.Radius * 0.5 * (s.X + s.Z);
            double h = this.Height * s.Y;
            var apex = new V3d(0, 0.5 * h, 0);
            double len = Math.Sqrt((d.X * d.X) + (d.Z * d.Z));
            var rim = len > 0 ? new V3d(r * d.X / len, -0.5 * h, r * d.Z / len) : new V3d(r, -0.5 * h, 0);
            return V3d.Dot(apex, d) >= V3d.Dot(rim, d) ? apex : rim;
        }
    }

    public class ConvexHullShape : PolyhedralConvexShape
    {
        private readonly V3d[] points;

        public unsafe ConvexHullShape(IntPtr points, int numPoints, int stride = 12)
        {
            this.points = new V3d[points == IntPtr.Zero ? 0 : numPoints];
            for (int i = 0; i < this.points.Length; i++)
            {
                float* p = (float*)((byte*)points + ((long)i * stride));
                this.points[i] = new V3d(p[0], p[1], p[2]);
            }
        }

        public ConvexHullShape(IEnumerable<Vector3> points)
        {
            var list = new List<V3d>();
            foreach (var p in points)
            {
                list.Add(new V3d(p));
            }

            this.points = list.ToArray();
        }

        public int NumPoints => this.points.Length;

        internal override V3d SupportLocal(V3d d)
        {
            var s = this.Scaling;
            var ds = d * s;
            var best = V3d.Zero;
            double bestDot = double.MinValue;
            foreach (var p in this.points)
            {
                double dot = V3d.Dot(p, ds);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    best = p;
                }
            }

            return best * s;
        }
    }

    public class EmptyShape : ConcaveShape
    {
        internal override void GetAabb(Affine t, out V3d min, out V3d max)
        {
            min = max = t.T;
        }

        internal override void RayTest(Affine world, V3d from, V3d to, HitSink sink)
        {
        }

        internal override void SweepTest(ConvexShape cast, Affine castFrom, V3d delta, Affine world, HitSink sink)
        {
        }
    }

    public abstract class ConcaveShape : CollisionShape
    {
    }

    public class CompoundShapeChild
    {
        public Matrix4x4 Transform { get; internal set; }

        public CollisionShape ChildShape { get; internal set; }
    }

    public class CompoundShape : CollisionShape
    {
        private readonly List<CompoundShapeChild> children = new List<CompoundShapeChild>();

        /// <summary>
        /// Both arguments are ignored: no dynamic AABB tree is built, and ray and sweep tests visit
        /// every child in list order.
        /// </summary>
        public CompoundShape(bool enableDynamicAabbTree = true, int initialChildCapacity = 0)
        {
        }

        public IReadOnlyList<CompoundShapeChild> ChildList => this.children;

        public int NumChildShapes => this.children.Count;

        public void AddChildShape(Matrix4x4 localTransform, CollisionShape shape)
        {
            this.children.Add(new CompoundShapeChild { Transform = localTransform, ChildShape = shape });
        }

        public CollisionShape GetChildShape(int index) => this.children[index].ChildShape;

        public Matrix4x4 GetChildTransform(int index) => this.children[index].Transform;

        /// <summary>
        /// The last child takes the removed slot, as the native compound does.
        /// </summary>
        public void RemoveChildShapeByIndex(int childShapeIndex)
        {
            int last = this.children.Count - 1;
            this.children[childShapeIndex] = this.children[last];
            this.children.RemoveAt(last);
        }

        public void RemoveChildShape(CollisionShape shape)
        {
            for (int i = this.children.Count - 1; i >= 0; i--)
            {
                if (this.children[i].ChildShape == shape)
                {
                    this.RemoveChildShapeByIndex(i);
                }
            }
        }

        /// <summary>
        /// The flag is ignored, since this stub keeps no cached local bounds for the compound.
        /// </summary>
        public void UpdateChildTransform(int childIndex, Matrix4x4 newChildTransform, bool shouldRecalculateLocalAabb = true)
        {
            this.children[childIndex].Transform = newChildTransform;
        }

        internal override void GetAabb(Affine t, out V3d min, out V3d max)
        {
            min = max = t.T;
            bool first = true;
            foreach (var child in this.children)
            {
                child.ChildShape.GetAabb(Affine.Mul(Affine.From(child.Transform), t), out var cmin, out var cmax);
                min = first ? cmin : V3d.Min(min, cmin);
                max = first ? cmax : V3d.Max(max, cmax);
                first = false;
            }
        }

        internal override void RayTest(Affine world, V3d from, V3d to, HitSink sink)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                int index = i;
                var child = this.children[i];
                child.ChildShape.RayTest(Affine.Mul(Affine.From(child.Transform), world), from, to, (ref ShapeHit hit) =>
                {
                    if (hit.ShapePart < 0 && hit.TriangleIndex < 0)
                    {
                        hit.TriangleIndex = index;
                    }

                    sink(ref hit);
                });
            }
        }

        internal override void SweepTest(ConvexShape cast, Affine castFrom, V3d delta, Affine world, HitSink sink)
        {
            for (int i = 0; i < this.children.Count; i++)
            {
                int index = i;
                var child = this.children[i];
                child.ChildShape.SweepTest(cast, castFrom, delta, Affine.Mul(Affine.From(child.Transform), world), (ref ShapeHit hit) =>
                {
                    if (hit.ShapePart < 0 && hit.TriangleIndex < 0)
                    {
                        hit.TriangleIndex = index;
                    }

                    sink(ref hit);
                });
            }
        }
    }

    public enum PhyScalarType
    {
        Single,
        Double,
        Int32,
        Int16,
        FixedPoint88,
        Byte,
    }

    public class IndexedMesh
    {
        public int NumTriangles { get; set; }

        public int NumVertices { get; set; }

        public IntPtr TriangleIndexBase { get; set; }

        public int TriangleIndexStride { get; set; }

        public IntPtr VertexBase { get; set; }

        public int VertexStride { get; set; }

        public PhyScalarType VertexType { get; set; } = PhyScalarType.Single;

        public PhyScalarType IndexType { get; set; } = PhyScalarType.Int32;
    }

    public abstract class StridingMeshInterface : IDisposable
    {
        internal readonly List<V3d> Vertices = new List<V3d>();
        internal readonly List<int> Indices = new List<int>();

        /// <summary>
        /// Empty here; BulletSharp's Dispose releases the native mesh interface.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Copies the vertex and index data of each indexed mesh when it is added.
    /// </summary>
    public class TriangleMesh : StridingMeshInterface
    {
        /// <summary>
        /// Both flags are ignored and vertices are always stored as doubles; in Bullet they choose
        /// 16- or 32-bit index storage and 3- or 4-component vertex storage.
        /// </summary>
        public TriangleMesh(bool use32BitIndices = true, bool use4ComponentVertices = true)
        {
        }

        /// <summary>
        /// Bullet's indexed-mesh array keeps reading the caller's buffers, so later edits to them
        /// show up there but not in this stub's copies.
        /// </summary>
        public unsafe void AddIndexedMesh(IndexedMesh mesh, PhyScalarType indexType = PhyScalarType.Int32)
        {
            if (mesh.VertexBase == IntPtr.Zero || mesh.TriangleIndexBase == IntPtr.Zero)
            {
                return;
            }

            int baseVertex = this.Vertices.Count;
            for (int i = 0; i < mesh.NumVertices; i++)
            {
                byte* v = (byte*)mesh.VertexBase + ((long)i * mesh.VertexStride);
                if (mesh.VertexType == PhyScalarType.Double)
                {
                    this.Vertices.Add(new V3d(((double*)v)[0], ((double*)v)[1], ((double*)v)[2]));
                }
                else
                {
                    this.Vertices.Add(new V3d(((float*)v)[0], ((float*)v)[1], ((float*)v)[2]));
                }
            }

            for (int t = 0; t < mesh.NumTriangles; t++)
            {
                byte* tri = (byte*)mesh.TriangleIndexBase + ((long)t * mesh.TriangleIndexStride);
                for (int k = 0; k < 3; k++)
                {
                    int index = indexType == PhyScalarType.Int16 ? ((ushort*)tri)[k] : (indexType == PhyScalarType.Byte ? tri[k] : ((int*)tri)[k]);
                    this.Indices.Add(baseVertex + index);
                }
            }
        }
    }

    public abstract class TriangleMeshShape : ConcaveShape
    {
        internal StridingMeshInterface Mesh;

        internal void GetTriangle(int t, V3d scaling, out V3d a, out V3d b, out V3d c)
        {
            a = this.Mesh.Vertices[this.Mesh.Indices[3 * t]] * scaling;
            b = this.Mesh.Vertices[this.Mesh.Indices[(3 * t) + 1]] * scaling;
            c = this.Mesh.Vertices[this.Mesh.Indices[(3 * t) + 2]] * scaling;
        }

        internal int TriangleCount => this.Mesh.Indices.Count / 3;

        private V3d? localMin;
        private V3d localMax;

        /// <summary>
        /// Bounds of the eight transformed corners of the cached local bounds.
        /// </summary>
        internal void GetAabb(Affine t, V3d scaling, out V3d min, out V3d max)
        {
            min = max = t.T;
            if (this.Mesh.Vertices.Count == 0)
            {
                return;
            }

            if (this.localMin == null)
            {
                var lmin = this.Mesh.Vertices[0];
                var lmax = lmin;
                foreach (var v in this.Mesh.Vertices)
                {
                    lmin = V3d.Min(lmin, v);
                    lmax = V3d.Max(lmax, v);
                }

                this.localMin = lmin;
                this.localMax = lmax;
            }

            var a = this.localMin.Value * scaling;
            var b = this.localMax * scaling;
            for (int i = 0; i < 8; i++)
            {
                var p = t.Point(new V3d((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z));
                min = i == 0 ? p : V3d.Min(min, p);
                max = i == 0 ? p : V3d.Max(max, p);
            }
        }

        /// <summary>
        /// Ray against every triangle, both faces; the normal faces the ray origin.
        /// </summary>
        internal void RayTest(Affine world, V3d scaling, V3d from, V3d to, HitSink sink)
        {
            var inv = world.Inverse();
            var o = inv.Point(from);
            var dir = inv.Point(to) - o;
            for (int t = 0; t < this.TriangleCount; t++)
            {
                this.GetTriangle(t, scaling, out var a, out var b, out var c);
                var e1 = b - a;
                var e2 = c - a;
                var pv = V3d.Cross(dir, e2);
                double det = V3d.Dot(e1, pv);
                if (Math.Abs(det) < 1e-18)
                {
                    continue;
                }

                double invDet = 1.0 / det;
                var tv = o - a;
                double u = V3d.Dot(tv, pv) * invDet;
                if (u < 0 || u > 1)
                {
                    continue;
                }

                var qv = V3d.Cross(tv, e1);
                double v = V3d.Dot(dir, qv) * invDet;
                if (v < 0 || u + v > 1)
                {
                    continue;
                }

                double f = V3d.Dot(e2, qv) * invDet;
                if (f < 0 || f > 1)
                {
                    continue;
                }

                var n = V3d.Cross(e1, e2);
                if (V3d.Dot(n, dir) > 0)
                {
                    n = -n;
                }

                var hit = new ShapeHit { Fraction = f, Normal = world.Normal(n), Point = from + ((to - from) * f), ShapePart = 0, TriangleIndex = t };
                sink(ref hit);
            }
        }

        internal void SweepTest(ConvexShape cast, Affine castFrom, V3d delta, Affine world, V3d scaling, HitSink sink)
        {
            var castSupport = cast.WorldSupport(castFrom);
            cast.GetAabb(castFrom, out var amin, out var amax);
            var smin = V3d.Min(amin, amin + delta);
            var smax = V3d.Max(amax, amax + delta);
            for (int t = 0; t < this.TriangleCount; t++)
            {
                this.GetTriangle(t, scaling, out var a, out var b, out var c);
                var wa = world.Point(a);
                var wb = world.Point(b);
                var wc = world.Point(c);
                var tmin = V3d.Min(wa, V3d.Min(wb, wc));
                var tmax = V3d.Max(wa, V3d.Max(wb, wc));
                if (tmin.X > smax.X || tmin.Y > smax.Y || tmin.Z > smax.Z || tmax.X < smin.X || tmax.Y < smin.Y || tmax.Z < smin.Z)
                {
                    continue;
                }

                SupportFunc tri = d =>
                {
                    double da = V3d.Dot(wa, d), db = V3d.Dot(wb, d), dc = V3d.Dot(wc, d);
                    return da >= db ? (da >= dc ? wa : wc) : (db >= dc ? wb : wc);
                };
                ConvexShape.ConvexSweep(castSupport, tri, castFrom.T, wa, delta, t, (ref ShapeHit hit) =>
                {
                    hit.ShapePart = 0;
                    sink(ref hit);
                });
            }
        }
    }

    public class BvhTriangleMeshShape : TriangleMeshShape
    {
        /// <summary>
        /// The compression and build flags are ignored: no BVH is made, and every query walks all
        /// triangles.
        /// </summary>
        public BvhTriangleMeshShape(StridingMeshInterface meshInterface, bool useQuantizedAabbCompression, bool buildBvh = true)
        {
            this.Mesh = meshInterface;
        }

        public StridingMeshInterface MeshInterface => this.Mesh;

        internal override void GetAabb(Affine t, out V3d min, out V3d max) => this.GetAabb(t, this.Scaling, out min, out max);

        internal override void RayTest(Affine world, V3d from, V3d to, HitSink sink) => this.RayTest(world, this.Scaling, from, to, sink);

        internal override void SweepTest(ConvexShape cast, Affine castFrom, V3d delta, Affine world, HitSink sink) => this.SweepTest(cast, castFrom, delta, world, this.Scaling, sink);
    }

    /// <summary>
    /// Applies its own scaling to a shared triangle mesh shape.
    /// </summary>
    public class ScaledBvhTriangleMeshShape : ConcaveShape
    {
        public ScaledBvhTriangleMeshShape(BvhTriangleMeshShape childShape, Vector3 localScaling)
        {
            this.ChildShape = childShape;
            this.LocalScaling = localScaling;
        }

        public BvhTriangleMeshShape ChildShape { get; }

        private V3d TotalScaling => this.Scaling * this.ChildShape.Scaling;

        internal override void GetAabb(Affine t, out V3d min, out V3d max) => this.ChildShape.GetAabb(t, this.TotalScaling, out min, out max);

        internal override void RayTest(Affine world, V3d from, V3d to, HitSink sink) => this.ChildShape.RayTest(world, this.TotalScaling, from, to, sink);

        internal override void SweepTest(ConvexShape cast, Affine castFrom, V3d delta, Affine world, HitSink sink) => this.ChildShape.SweepTest(cast, castFrom, delta, world, this.TotalScaling, sink);
    }
}
