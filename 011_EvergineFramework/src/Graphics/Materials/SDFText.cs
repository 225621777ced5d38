namespace Evergine.Framework.Graphics.Materials
{
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Mathematics;

    /// <summary>
    /// Multi-channel Signed Distance Fields technique material.
    /// </summary>
    [MaterialDecorator("e6f51776-1e8e-449d-8fc4-c0a3a4e4de5c")]
    public class SDFText : MaterialDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SDFText" /> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public SDFText(Effect effect)
            : base(new Material(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SDFText" /> class.
        /// </summary>
        /// <param name="material">The material.</param>
        public SDFText(Material material)
            : base(material)
        {
        }

        /// <summary>
        /// Gets the public PerDrawCall_World.
        /// </summary>
        public Matrix4x4 PerDrawCall_World
        {
            get
            {
                // A 4x4 float matrix is 64 bytes and fills constant buffer 0 on its own.
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(0);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData<Matrix4x4>(value, 0);
            }
        }

        /// <summary>
        /// Gets the public PerCamera_ViewProj.
        /// </summary>
        public Matrix4x4 PerCamera_ViewProj
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<Matrix4x4>(0);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<Matrix4x4>(value, 0);
            }
        }

        /// <summary>
        /// Gets the public PerCamera_MultiviewViewProj.
        /// </summary>
        public Matrix4x4 PerCamera_MultiviewViewProj
        {
            get
            {
                // Starts right after the 64-byte ViewProj. The region from 64 to 448 is 384 bytes,
                // room for six matrices.
                return this.material.CBuffers[1].GetBufferData<Matrix4x4>(64);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<Matrix4x4>(value, 64);
            }
        }

        /// <summary>
        /// Gets the public PerCamera_MultiviewEyePosition.
        /// </summary>
        public Vector4 PerCamera_MultiviewEyePosition
        {
            get
            {
                // The region from 448 to 544 is 96 bytes, room for six Vector4 eye positions.
                return this.material.CBuffers[1].GetBufferData<Vector4>(448);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<Vector4>(value, 448);
            }
        }

        /// <summary>
        /// Gets the public PerCamera_EyeCount.
        /// </summary>
        public int PerCamera_EyeCount
        {
            get
            {
                // Read as a 4-byte int at 544, after the eye positions.
                return this.material.CBuffers[1].GetBufferData<int>(544);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<int>(value, 544);
            }
        }

        /// <summary>
        /// Gets the public Parameters_ForegroundColor.
        /// </summary>
        public Vector4 Parameters_ForegroundColor
        {
            get
            {
                // Buffer 2 layout: color at 0..15, Vector2 at 16..23, then floats at 24 and 28,
                // filling 32 bytes.
                return this.material.CBuffers[2].GetBufferData<Vector4>(0);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<Vector4>(value, 0);
            }
        }

        /// <summary>
        /// Gets the public Parameters_TextureSize.
        /// </summary>
        public Vector2 Parameters_TextureSize
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<Vector2>(16);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<Vector2>(value, 16);
            }
        }

        /// <summary>
        /// Gets the public Parameters_PxRange.
        /// </summary>
        public float Parameters_PxRange
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(24);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 24);
            }
        }

        /// <summary>
        /// Gets the public Parameters_Thickness.
        /// </summary>
        public float Parameters_Thickness
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(28);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData<float>(value, 28);
            }
        }

        /// <summary>
        /// Gets or sets the diffuse texture (texture slot 0).
        /// </summary>
        public Texture GlyphTexture
        {
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value); }
        }

        /// <summary>
        /// Gets or sets the sampler state (sampler slot 0).
        /// </summary>
        public SamplerState GlyphSampler
        {
            get { return this.material.SamplerSlots[0].Sampler; }
            set { this.material.SetSampler(value); }
        }
    }
}
