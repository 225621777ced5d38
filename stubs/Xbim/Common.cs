// Plain stand-in for the Ifc model API beyond what the BIM import reads; what it reads is real: entity, collection, progress and triangulation types as far as the callers use them.
using System.Collections.Generic;

namespace Xbim.Common
{
    public delegate void ReportProgressDelegate(int percentProgress, object userState);

    public interface IPersistEntity
    {
        int EntityLabel { get; }

        string ExpressTypeName { get; }
    }

    public interface IItemSet<T> : IList<T>
    {
    }

    public interface IEntityCollection : IEnumerable<IPersistEntity>
    {
        IPersistEntity this[int label] { get; }

        long Count { get; }

        IEnumerable<T> OfType<T>();
    }

    internal sealed class ItemSet<T> : List<T>, IItemSet<T>
    {
        public ItemSet()
        {
        }

        public ItemSet(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}

namespace Xbim.Common.Geometry
{
    public struct XbimPoint3D
    {
        public double X;
        public double Y;
        public double Z;

        public XbimPoint3D(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
    }

    /// <summary>
    /// Triangles of one face, three vertex indices each.
    /// </summary>
    public class XbimFaceTriangulation
    {
        public XbimFaceTriangulation(IList<int> indices)
        {
            this.Indices = indices;
        }

        public IList<int> Indices { get; }

        public int TriangleCount => this.Indices.Count / 3;
    }

    public class XbimShapeTriangulation
    {
        public XbimShapeTriangulation(IList<XbimPoint3D> vertices, IList<XbimFaceTriangulation> faces)
        {
            this.Vertices = vertices;
            this.Faces = faces;
        }

        public IList<XbimPoint3D> Vertices { get; }

        public IList<XbimFaceTriangulation> Faces { get; }
    }
}
