using Evergine.Framework.Graphics.Effects;

namespace Evergine.Framework.Assets.Serialization
{
    /// <summary>
    /// Serializer class for the effects.
    /// </summary>
    public class EffectYamlSerializer : BaseYamlAssetSerializer<Effect>
    {
    }
}
