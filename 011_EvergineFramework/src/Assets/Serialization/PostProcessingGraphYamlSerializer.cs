using Evergine.Framework.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the PostProcessingGraph.
    /// </summary>
    public class PostProcessingGraphYamlSerializer : BaseYamlAssetSerializer<PostProcessingGraph>
    {
    }
}
