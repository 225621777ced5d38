// Working replacement: the points of one chunk.
namespace PointCloud.Data.DataTypes
{
    public interface IValueBufferSet
    {
        /// <summary>
        /// The number of points held.
        /// </summary>
        int CountMin { get; }

        /// <summary>
        /// Takes the first <paramref name="n"/> points.
        /// </summary>
        CloudPoint[] Consume(int n);
    }

    /// <summary>
    /// The points of a chunk read by the LAS and E57 readers, in an array of their own.
    /// </summary>
    internal sealed class PointBuffer : IValueBufferSet
    {
        private readonly CloudPoint[] points;

        public PointBuffer(CloudPoint[] points) => this.points = points;

        public int CountMin => this.points.Length;

        public CloudPoint[] Consume(int n) => n == this.points.Length ? this.points : this.points.AsSpan(0, n).ToArray();
    }
}
