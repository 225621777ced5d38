namespace Evergine.Framework.Graphics.Materials
{
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Framework.Managers;

    /// <summary>
    /// RenderQuad material.
    /// </summary>
    public class RenderQuad : MaterialDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderQuad"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public RenderQuad(Effect effect)
            : base(new Material(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderQuad"/> class.
        /// </summary>
        /// <param name="material">The material.</param>
        public RenderQuad(Material material)
            : base(material)
        {
        }

        /// <summary>
        /// Gets the DiffuseTexture.
        /// </summary>
        public Texture DiffuseTexture
        {
            get { return this.material.TextureSlots[0].Texture; }
            // SetTexture without an index writes slot 0, matching DiffuseTexture's getter.
            set { this.material.SetTexture(value); }
        }

        /// <summary>
        /// Gets the DiffuseTextureArray.
        /// </summary>
        public Texture DiffuseTextureArray
        {
            get { return this.material.TextureSlots[1].Texture; }
            // The array texture uses slot 1, separate from the 2D texture in slot 0.
            set { this.material.SetTexture(value, 1); }
        }

        /// <summary>
        /// Gets or sets the Sampler.
        /// </summary>
        public SamplerState Sampler
        {
            get { return this.material.SamplerSlots[0].Sampler; }
            set { this.material.SetSampler(value); }
        }
    }
}
