using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// The nodes of one post-processing graph in run order, and the texture its end node reads.
    /// </summary>
    public struct PostProcessingGraphBatch
    {
        public PostProcessingGraphBatchItem[] items;

        public Texture lastOutputTexture;
    }
}
