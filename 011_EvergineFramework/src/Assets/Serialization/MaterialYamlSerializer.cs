using Evergine.Framework.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the materials.
    /// </summary>
    public class MaterialYamlSerializer : BaseYamlAssetSerializer<Material>
    {
    }
}
