// Working replacement: the scans a file holds.
using Evergine.Mathematics;

namespace PointCloud.Data.PointBase
{
    public interface ICloudHeader
    {
        int ScanCount { get; }

        string[] ScanNames { get; }

        /// <summary>
        /// The position of each scan (where its scanner stood).
        /// </summary>
        Vector3[] ScanPoints { get; }
    }

    internal sealed class ScanHeader : ICloudHeader
    {
        public ScanHeader(string[] scanNames, Vector3[] scanPoints)
        {
            this.ScanNames = scanNames;
            this.ScanPoints = scanPoints;
        }

        public int ScanCount => this.ScanNames.Length;

        public string[] ScanNames { get; }

        public Vector3[] ScanPoints { get; }
    }
}
