// Working replacement: how an importer splits a file into chunks.
namespace PointCloud.Data
{
    public struct ParsingConfiguration
    {
        /// <param name="maxChunkPointCount">The most points one chunk holds.</param>
        /// <param name="readPoints">False when only the header is wanted; the readers here read a header the same way either way.</param>
        public ParsingConfiguration(int maxChunkPointCount, bool readPoints = true)
        {
            this.MaxChunkPointCount = maxChunkPointCount;
        }

        public int MaxChunkPointCount { get; }
    }
}
