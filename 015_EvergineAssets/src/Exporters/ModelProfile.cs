namespace Evergine.Assets.Exporters
{
    using Evergine.Framework.Assets;

    /// <summary>
    /// Model profile.
    /// </summary>
    public class ModelProfile : AssetProfile
    {
    }
}
