using Evergine.Common.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the textures.
    /// </summary>
    /// <seealso cref="BaseYamlAssetSerializer{T}" />
    public class TextureYamlSerializer : BaseYamlAssetSerializer<Texture>
    {
    }
}
