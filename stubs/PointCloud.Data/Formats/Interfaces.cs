// Working replacement: the importer and exporter contracts; each format's own interface lives in the namespace its callers name.
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Mathematics;
using PointCloud.Data;
using PointCloud.Data.Formats;

namespace PointCloud.Data.Formats
{
    public interface IImporter
    {
        void Initialize(string filePath);

        Task<PointCloudFileInfo> ReadInfoAsync();

        IAsyncEnumerable<Chunk> ReadChunks(ParsingConfiguration config);
    }

    public interface IExporter : IDisposable
    {
        /// <summary>
        /// Opens the file for <paramref name="pointCount"/> points; the scans are named and placed
        /// by <paramref name="scanNames"/> and <paramref name="scanPoints"/>.
        /// </summary>
        void Initialize(string filePath, long pointCount, bool hasLabels, string[] scanNames = null, Vector3[] scanPoints = null);

        unsafe void WritePoints(CloudPoint* firstPoint, long count);

        bool Close();
    }

    public interface IPCDImporter : IImporter
    {
    }

    public interface IEPCImporter : IImporter
    {
    }
}

namespace PCD
{
    public interface IPCDExporter : IExporter
    {
    }
}

namespace EPC
{
    public interface IEPCExporter : IExporter
    {
    }
}

namespace LAS
{
    public interface ILASImporter : IImporter
    {
    }
}

namespace E57
{
    public interface IE57Importer : IImporter
    {
    }

    public interface IE57Exporter : IExporter
    {
    }
}
