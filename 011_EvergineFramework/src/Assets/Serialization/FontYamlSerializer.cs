using Evergine.Framework.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the fonts.
    /// </summary>
    public class FontYamlSerializer : BaseYamlAssetSerializer<Font>
    {
    }
}
