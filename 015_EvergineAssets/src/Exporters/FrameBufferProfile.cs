namespace Evergine.Assets.Exporters
{
    using Evergine.Framework.Assets;

    /// <summary>
    /// Frame buffer profile.
    /// </summary>
    public class FrameBufferProfile : AssetProfile
    {
    }
}
