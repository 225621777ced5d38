using System;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Ties a decorator class to an effect by Id; more than one may be applied to a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MaterialDecoratorAttribute : Attribute
    {
        /// <summary>
        /// Gets the effect ID.
        /// </summary>
        public Guid EffectId { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialDecoratorAttribute"/> class.
        /// </summary>
        /// <param name="effectId">Effect Id.</param>
        public MaterialDecoratorAttribute(string effectId)
        {
            // A malformed string throws FormatException when the attribute is read.
            this.EffectId = Guid.Parse(effectId);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialDecoratorAttribute"/> class.
        /// </summary>
        /// <param name="effectId">Effect Id.</param>
        public MaterialDecoratorAttribute(Guid effectId)
        {
            this.EffectId = effectId;
        }
    }
}
