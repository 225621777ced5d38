namespace Evergine.Assets.Exporters
{
    using Evergine.Framework.Assets;

    /// <summary>
    /// Material profile.
    /// </summary>
    public class MaterialProfile : AssetProfile
    {
    }
}
