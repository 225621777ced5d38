namespace Evergine.Framework.Graphics.Materials
{
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Framework.Managers;
    using Evergine.Mathematics;

    /// <summary>
    /// Atmospheric material.
    /// </summary>
    [MaterialDecorator("d551eb2b-202d-454d-a059-c3ddce284636")]
    public class AtmosphericMaterial : MaterialDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AtmosphericMaterial" /> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public AtmosphericMaterial(Effect effect)
            : this(new Material(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtmosphericMaterial" /> class.
        /// </summary>
        /// <param name="material">The material.</param>
        public AtmosphericMaterial(Material material)
            : base(material)
        {
        }

        /// <summary>
        /// Gets the public SunSize.
        /// </summary>
        public float SunSize
        {
            get
            {
                // Constant buffer 2 holds SunSize, SunSizeConvergence and AtmosphereThickness as
                // consecutive floats at byte offsets 0, 4 and 8.
                return this.material.CBuffers[2].GetBufferData<float>(0);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 0);
            }
        }

        /// <summary>
        /// Gets the public SunSizeConvergence.
        /// </summary>
        public float SunSizeConvergence
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(4);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 4);
            }
        }

        /// <summary>
        /// Gets the public AtmosphereThickness.
        /// </summary>
        public float AtmosphereThickness
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(8);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 8);
            }
        }

        /// <summary>
        /// Gets the public SkyTint.
        /// </summary>
        public Vector3 SkyTint
        {
            get
            {
                // Starts at 16 rather than 12, so the Vector3 begins on a 16-byte register
                // boundary.
                return this.material.CBuffers[2].GetBufferData<Vector3>(16);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<Vector3>(value, 16);
            }
        }

        /// <summary>
        /// Gets the public GroundColor.
        /// </summary>
        public Vector3 GroundColor
        {
            get
            {
                // Starts at 32, the next 16-byte row after SkyTint at 16.
                return this.material.CBuffers[2].GetBufferData<Vector3>(32);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<Vector3>(value, 32);
            }
        }

        /// <summary>
        /// Gets or sets the sample texture (texture slot 0).
        /// </summary>
        /// <value>
        /// First slot texture.
        /// </value>
        public Texture Texture
        {
            get { return this.material.TextureSlots[0].Texture; }
            // Uses SetTexture's default slot, which must be slot 0 to match the getter.
            set { this.material.SetTexture(value); }
        }

        /// <summary>
        /// Gets or sets the sampler state (sampler slot 0).
        /// </summary>
        /// <value>
        /// The sampler state.
        /// </value>
        public SamplerState TextureSampler
        {
            get { return this.material.SamplerSlots[0].Sampler; }
            set { this.material.SetSampler(value); }
        }
    }
}
