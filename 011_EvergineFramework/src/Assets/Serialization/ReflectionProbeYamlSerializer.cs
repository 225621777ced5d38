using Evergine.Framework.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the reflectionProbes.
    /// </summary>
    public class ReflectionProbeYamlSerializer : BaseYamlAssetSerializer<ReflectionProbe>
    {
    }
}
