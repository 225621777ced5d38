using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;

namespace Evergine.Framework.Graphics.Computes
{
    /// <summary>
    ///  RadianceCompute Material Decorator.
    /// </summary>
    [MaterialDecorator("d0cd29fb-701e-4e2e-b6af-d9d138675e06")]
    public class RadianceCompute : ComputeTaskDecorator
    {
        /// <summary>
        /// Number of radiance mip levels written: one per output view (OutputMip1View to OutputMip8View).
        /// </summary>
        public const int MipLevelsToGenerate = 8;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadianceCompute"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public RadianceCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RadianceCompute" /> class.
        /// </summary>
        /// <param name="computeTask">The ComputeTask.</param>
        public RadianceCompute(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        /// <summary>
        /// Gets or sets the CubemapSize.
        /// </summary>
        public uint Parmams_CubemapSize
        {
            get
            {
                // Four uint fields at offsets 0, 4, 8 and 12 fill exactly one 16-byte row of
                // CBuffers[0].
                return this.material.CBuffers[0].GetBufferData<uint>(0);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the FirstMip.
        /// </summary>
        public uint Parmams_FirstMip
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(4);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 4);
            }
        }

        /// <summary>
        /// Gets or sets the NumMipLevelsToGenerate.
        /// </summary>
        public uint Parmams_NumMipLevelsToGenerate
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(8);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 8);
            }
        }

        /// <summary>
        /// Gets or sets the TotalNumMipLevels.
        /// </summary>
        public uint Parmams_TotalNumMipLevels
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(12);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 12);
            }
        }

        /// <summary>
        /// Gets or sets the Texture.
        /// </summary>
        public Texture SourceTexture
        {
            get
            {
                // SourceTexture and SourceTextureView both access TextureSlots[0], so setting one
                // targets the same slot as the other.
                return this.material.TextureSlots[0].Texture;
            }

            set
            {
                this.material.SetTexture(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the Texture.
        /// </summary>
        public TextureView SourceTextureView
        {
            get
            {
                return this.material.TextureSlots[0].TextureView;
            }

            set
            {
                this.material.SetTextureView(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the Sampler.
        /// </summary>
        public SamplerState Sampler
        {
            get
            {
                // The sampler uses its own SamplerSlots array, so its index 0 is separate from
                // texture slot 0.
                return this.material.SamplerSlots[0].Sampler;
            }

            set
            {
                this.material.SetSampler(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip1.
        /// </summary>
        public Texture OutputMip1
        {
            get
            {
                // Output mips 1 to 8 map to UABuffers 0 to 7; OutputMipN is always at index N−1.
                return this.material.UABuffers[0].UATexture;
            }

            set
            {
                this.material.SetUATexture(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip1View.
        /// </summary>
        public TextureView OutputMip1View
        {
            get
            {
                // The texture and view for each output mip share one UABuffers entry, reached
                // through UATexture and UATextureView.
                return this.material.UABuffers[0].UATextureView;
            }

            set
            {
                this.material.SetUATextureView(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip2.
        /// </summary>
        public Texture OutputMip2
        {
            get
            {
                return this.material.UABuffers[1].UATexture;
            }

            set
            {
                this.material.SetUATexture(value, 1);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip2View.
        /// </summary>
        public TextureView OutputMip2View
        {
            get
            {
                return this.material.UABuffers[1].UATextureView;
            }

            set
            {
                this.material.SetUATextureView(value, 1);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip3.
        /// </summary>
        public Texture OutputMip3
        {
            get
            {
                return this.material.UABuffers[2].UATexture;
            }

            set
            {
                this.material.SetUATexture(value, 2);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip3View.
        /// </summary>
        public TextureView OutputMip3View
        {
            get
            {
                return this.material.UABuffers[2].UATextureView;
            }

            set
            {
                this.material.SetUATextureView(value, 2);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip4.
        /// </summary>
        public Texture OutputMip4
        {
            get
            {
                return this.material.UABuffers[3].UATexture;
            }

            set
            {
                this.material.SetUATexture(value, 3);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip4View.
        /// </summary>
        public TextureView OutputMip4View
        {
            get
            {
                return this.material.UABuffers[3].UATextureView;
            }

            set
            {
                this.material.SetUATextureView(value, 3);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip5.
        /// </summary>
        public Texture OutputMip5
        {
            get
            {
                return this.material.UABuffers[4].UATexture;
            }

            set
            {
                this.material.SetUATexture(value, 4);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip5View.
        /// </summary>
        public TextureView OutputMip5View
        {
            get
            {
                return this.material.UABuffers[4].UATextureView;
            }

            set
            {
                this.material.SetUATextureView(value, 4);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip6.
        /// </summary>
        public Texture OutputMip6
        {
            get
            {
                return this.material.UABuffers[5].UATexture;
            }

            set
            {
                this.material.SetUATexture(value, 5);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip6View.
        /// </summary>
        public TextureView OutputMip6View
        {
            get
            {
                return this.material.UABuffers[5].UATextureView;
            }

            set
            {
                this.material.SetUATextureView(value, 5);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip7.
        /// </summary>
        public Texture OutputMip7
        {
            get
            {
                return this.material.UABuffers[6].UATexture;
            }

            set
            {
                this.material.SetUATexture(value, 6);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip7View.
        /// </summary>
        public TextureView OutputMip7View
        {
            get
            {
                return this.material.UABuffers[6].UATextureView;
            }

            set
            {
                this.material.SetUATextureView(value, 6);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip8.
        /// </summary>
        public Texture OutputMip8
        {
            get
            {
                return this.material.UABuffers[7].UATexture;
            }

            set
            {
                this.material.SetUATexture(value, 7);
            }
        }

        /// <summary>
        /// Gets or sets the OutputMip8View.
        /// </summary>
        public TextureView OutputMip8View
        {
            get
            {
                return this.material.UABuffers[7].UATextureView;
            }

            set
            {
                this.material.SetUATextureView(value, 7);
            }
        }
    }
}
