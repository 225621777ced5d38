namespace Evergine.Framework.Graphics.Materials
{
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Framework.Managers;
    using Evergine.Mathematics;

    /// <summary>
    /// BackgroundImageEffect material
    /// </summary>
    [MaterialDecorator("5d9b7441-7fcd-4167-9dd4-05e6dce235e7")]
    public class BackgroundImageEffect : MaterialDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundImageEffect"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public BackgroundImageEffect(Effect effect)
            : this(new Material(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BackgroundImageEffect"/> class.
        /// </summary>
        /// <param name="material">The material.</param>
        public BackgroundImageEffect(Material material)
            : base(material)
        {
        }

        /// <summary>
        /// Gets or sets the public Properties_TexCoordFactor.
        /// </summary>
        public Vector2 Properties_TexCoordFactor
        {
            get
            {
                // A Vector2 takes bytes 0..7, so the next float sits at 8.
                return this.material.CBuffers[0].GetBufferData<Vector2>(0);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData<Vector2>(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the public Properties_SliceIndex.
        /// </summary>
        public float Properties_SliceIndex
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<float>(8);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData<float>(value, 8);
            }
        }

        /// <summary>
        /// Gets or sets the Texture.
        /// </summary>
        public Texture Texture
        {
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value); }
        }

        /// <summary>
        /// Gets or sets the Texture2Array.
        /// </summary>
        public Texture Texture2Array
        {
            get { return this.material.TextureSlots[1].Texture; }
            set { this.material.SetTexture(value, 1); }
        }

        /// <summary>
        /// Gets or sets the Texture3.
        /// </summary>
        public Texture Texture3
        {
            get { return this.material.TextureSlots[2].Texture; }
            // Slot indices do not follow the numbers in the names: Texture3 is slot 2 and Texture1
            // is slot 3.
            set { this.material.SetTexture(value, 2); }
        }

        /// <summary>
        /// Gets or sets the Texture1.
        /// </summary>
        public Texture Texture1
        {
            get { return this.material.TextureSlots[3].Texture; }
            set { this.material.SetTexture(value, 3); }
        }

        /// <summary>
        /// Gets or sets the sampler state (sampler slot 0).
        /// </summary>
        /// <value>
        /// The sampler state.
        /// </value>
        public SamplerState Sampler
        {
            get { return this.material.SamplerSlots[0].Sampler; }
            set { this.material.SetSampler(value); }
        }
    }
}
