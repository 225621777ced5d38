/*
 * Reads an EPC set back: Initialize records the directory and base name, ReadInfoAsync parses the
 * .epc header and adds the file's byte length, and ReadChunks streams every .epx file in that
 * directory whose name starts with the base name and a dash. Each data file is read whole and
 * yielded as a chunk carrying only point data.
 */
using Evergine.Mathematics;
using PointCloud.Data;
using PointCloud.Data.Formats;

namespace EPC;

public class EPCImporter : IEPCImporter
{
    private string basePath = string.Empty;
    private EPCHeader header;
    private string baseName = string.Empty;
    private string baseFile = string.Empty;

    public void Initialize(string filePath)
    {
        if (filePath == null)
        {
            throw new ArgumentNullException(nameof(filePath));
        }

        this.basePath = Path.GetDirectoryName(filePath) ?? string.Empty;
        this.baseName = Path.GetFileNameWithoutExtension(filePath);
        this.baseFile = Path.Combine(this.basePath, this.baseName);
    }

    public Task<PointCloudFileInfo> ReadInfoAsync()
    {
        var filePath = this.baseFile + "." + EPCConstants.MainExtension;
        header = EPCHeader.Read(filePath);
        header.FileSize = new FileInfo(filePath).Length;

        return Task.FromResult(new PointCloudFileInfo(
            filePath,
            header.FileSize,
            header.PointCount,
            default,
            Matrix4x4.Identity,
            header));
    }

    public async IAsyncEnumerable<Chunk> ReadChunks(ParsingConfiguration config)
    {
        // Read a collection of files - {Name}-{Index}.epx

        foreach (var filePath in Directory
            .GetFiles(this.basePath, "*." + EPCConstants.DataExtension)
            .Where(path => Path.GetFileNameWithoutExtension(path).StartsWith(this.baseName + "-")))
        {
            var chunk = EPCChunk.Read(filePath);

            var result = new Chunk(
                new EPCPoints(chunk.PointData),
                null, /* Normals */
                null, /* Indices */
                null  /* Labels */);

            // Reading is synchronous; the completed task only satisfies the async iterator.
            yield return await Task.FromResult(result);
        }
    }
}
