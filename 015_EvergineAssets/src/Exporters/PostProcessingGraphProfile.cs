namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Post processing graph profile.
    /// </summary>
    public class PostProcessingGraphProfile : AssetProfile
    {
    }
}
