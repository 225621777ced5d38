using Evergine.Framework.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the models.
    /// </summary>
    public class ModelYamlSerializer : BaseYamlAssetSerializer<Model>
    {
    }
}
