using Evergine.Common.Audio;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the soudn buffers.
    /// </summary>
    /// <seealso cref="BaseYamlAssetSerializer{T}" />
    public class SoundYamlSerializer : BaseYamlAssetSerializer<AudioBuffer>
    {
    }
}
