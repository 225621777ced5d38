using Evergine.Common.Graphics;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the framebuffers.
    /// </summary>
    public class FrameBufferYamlSerializer : BaseYamlAssetSerializer<FrameBuffer>
    {
    }
}
