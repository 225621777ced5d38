// Working replacement: a run of points handed from an importer to its caller.
using Evergine.Mathematics;
using PointCloud.Data.DataTypes;

namespace PointCloud.Data
{
    public class Chunk
    {
        /// <summary>
        /// Normals, indices and labels are not kept: every reader here carries the label inside
        /// <see cref="CloudPoint"/> and reads no normals or indices.
        /// </summary>
        public Chunk(IValueBufferSet valueBufferSet, Vector3[] normals = null, uint[] indices = null, uint[] labels = null)
        {
            this.ValueBufferSet = valueBufferSet;
        }

        public IValueBufferSet ValueBufferSet { get; }

        /// <summary>
        /// The number of points the chunk holds.
        /// </summary>
        public int Count => this.ValueBufferSet.CountMin;
    }
}
