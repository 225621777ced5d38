using Evergine.Common.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the RenderLayers.
    /// </summary>
    /// <seealso cref="BaseYamlAssetSerializer{T}" />
    public class RenderLayerYamlSerializer : BaseYamlAssetSerializer<RenderLayerDescription>
    {
    }
}
