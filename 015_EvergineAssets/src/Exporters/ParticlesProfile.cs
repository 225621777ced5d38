namespace Evergine.Assets.Exporters
{
    using Evergine.Framework.Assets;

    /// <summary>
    /// Particles profile.
    /// </summary>
    public class ParticlesProfile : AssetProfile
    {
    }
}
