using Evergine.Framework.Particles.Asset;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the particle systems.
    /// </summary>
    public class ParticlesYamlSerializer : BaseYamlAssetSerializer<ParticleSystem>
    {
    }
}
