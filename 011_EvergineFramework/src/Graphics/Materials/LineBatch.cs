namespace Evergine.Framework.Graphics.Materials
{
    using Evergine.Common.Attributes;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Mathematics;

    /// <summary>
    /// LineBatch material.
    /// </summary>
    [MaterialDecorator("dcb1f60a-82ad-40fc-8fbb-7b85caa6de0a")]
    public class LineBatch : MaterialDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LineBatch"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public LineBatch(Effect effect)
            : base(new Material(effect))
        {
        }
    }
}
