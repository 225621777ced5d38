using Evergine.Framework.Graphics.Effects;

namespace Evergine.Framework.Graphics.Sprite
{
    /// <summary>
    /// Material of the sprite batches.
    /// </summary>
    public class SpriteBatchMaterial : MaterialDecorator
    {
        public SpriteBatchMaterial(Effect effect)
            : base(new Material(effect, false, false))
        {
        }
    }
}
