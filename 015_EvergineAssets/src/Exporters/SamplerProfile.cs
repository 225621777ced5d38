namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Sampler profile.
    /// </summary>
    public class SamplerProfile : AssetProfile
    {
    }
}
