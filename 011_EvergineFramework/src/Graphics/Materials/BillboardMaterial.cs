namespace Evergine.Framework.Graphics.Materials
{
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Framework.Managers;

    /// <summary>
    /// Billboard material.
    /// </summary>
    [MaterialDecorator("dbb1f60a-82ad-40fc-8fbb-7b85caa6de0a")]
    public class BillboardMaterial : MaterialDecorator
    {
        /// <summary>
        /// Per Camera buffer constant buffer.
        /// </summary>
        public ConstantBuffer PerCameraBuffer => this.material.CBuffers[0];

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        public Texture Texture
        {
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value); }
        }

        /// <summary>
        /// Gets or sets the sampler.
        /// </summary>
        public SamplerState Sampler
        {
            get { return this.material.SamplerSlots[0].Sampler; }
            set { this.material.SetSampler(value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillboardMaterial"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public BillboardMaterial(Effect effect)
            : base(new Material(effect, false, false))
        {
        }
    }
}
