using Evergine.Common.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the SamplerStates.
    /// </summary>
    /// <seealso cref="BaseYamlAssetSerializer{T}" />
    public class SamplerStateYamlSerializer : BaseYamlAssetSerializer<SamplerState>
    {
    }
}
