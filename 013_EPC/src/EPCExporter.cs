/*
 * Writes a point cloud as one header file plus numbered data files sharing a base path. Initialize
 * must run first: it strips the extension, writes the header with the total point count and scan
 * list, resets the chunk counter and marks the exporter open. Each WritePoints call then cuts its
 * points into chunks of at most ten million and writes each to {base}-{n}.epx, numbering on from
 * earlier calls. Close only marks the exporter closed, and Dispose routes through it.
 */
using Evergine.Mathematics;
using PointCloud.Data.Formats;

namespace EPC;

public class EPCExporter : IEPCExporter
{
    private string baseFile;

    /// <summary>
    /// Last chunk number used; it is incremented before formatting, so the first data file ends in
    /// -1.
    /// </summary>
    private int idx;
    private bool isOpen = false;
    private long pointCount;

    public void Initialize(string filePath, long pointCount, bool hasLabels, string[]? scanNames = null, Vector3[]? scanPoints = null)
    {
        var dir = Path.GetDirectoryName(filePath) ?? string.Empty;
        var name = Path.GetFileNameWithoutExtension(filePath);
        baseFile = Path.Combine(dir, name);
        this.pointCount = pointCount;
        // The header writes one name and one position per scan; missing scan arrays mean no scans.
        this.scanNames = scanNames ?? [];
        this.scanPoints = scanPoints ?? [];

        WriteHeader(clean: true);

        this.isOpen = true;
        this.idx = 0;
    }

    public unsafe void WritePoints(PointCloud.Data.CloudPoint* firstPoint, long pointCount)
    {
        if (!isOpen)
        {
            throw new ApplicationException("The EPC exporter failed, please check that a loaded file is open");
        }

        // Fix the uint buffer address and write it to file
        long remainingPoints = pointCount;
        var chunkPointer = firstPoint;
        do
        {
            // For 25,000,000 points this writes 10M, 10M then 5M into three files; since the check
            // comes after the body, a call with 0 points still writes one empty chunk file.
            long pointsToWrite = (remainingPoints > 10000000) ? 10000000 : remainingPoints;
            WriteChunk(chunkPointer, pointsToWrite);

            remainingPoints -= pointsToWrite;
            chunkPointer += pointsToWrite;

        } while (remainingPoints > 0);
    }

    public bool Close()
    {
        if (!this.isOpen)
        {
            return true;
        }

        this.isOpen = false;

        Dispose();

        return true;
    }

    public void Dispose()
    {
        Close();
    }

    private unsafe void WriteChunk(PointCloud.Data.CloudPoint* points, long pointCount)
    {
        var chunk = new EPCChunk(pointCount);

        var filePath = $"{baseFile}-{GetUniqueChunkID()}.{EPCConstants.DataExtension}";

        //Save
        chunk.Write(filePath, points, 0);
    }

    private string[] scanNames = [];
    private Vector3[] scanPoints = [];

    private string GetUniqueChunkID()
    {
        this.idx++;
        return Convert.ToString(idx);
    }

    private EPCHeader WriteHeader(bool clean = true)
    {
        EPCHeader header = new EPCHeader(EPCConstants.Version, EPCConstants.Notes[0], pointCount, 0, 0, scanNames, scanPoints);
        var filePath = baseFile + "." + EPCConstants.MainExtension;
        header.Write(filePath, clean);
        return header;
    }
}
