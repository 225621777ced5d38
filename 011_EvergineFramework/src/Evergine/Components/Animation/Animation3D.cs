using Evergine.Framework;
using Evergine.Framework.Graphics;

namespace Evergine.Components.Animation
{
    /// <summary>
    /// The animation component of a model's root entity: it holds the model whose clips animate the
    /// entity hierarchy.
    /// </summary>
    public class Animation3D : Component
    {
        /// <summary>
        /// Gets or sets the animated model.
        /// </summary>
        public Model Model { get; set; }
    }
}
