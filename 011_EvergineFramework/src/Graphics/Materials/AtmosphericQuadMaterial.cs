namespace Evergine.Framework.Graphics.Materials
{
    using Evergine.Common.Attributes;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Framework.Managers;
    using Evergine.Mathematics;

    /// <summary>
    /// Atmospheric quad material.
    /// </summary>
    [MaterialDecorator("d68b16ac-1b98-4b1a-95f6-eb39a41b70ec")]
    public class AtmosphericQuadMaterial : MaterialDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AtmosphericQuadMaterial"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public AtmosphericQuadMaterial(Effect effect)
            : this(new Material(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtmosphericQuadMaterial"/> class.
        /// </summary>
        /// <param name="material">The material.</param>
        public AtmosphericQuadMaterial(Material material)
            : base(material)
        {
        }

        /// <summary>
        /// Gets the public SunDirection.
        /// </summary>
        public Vector3 SunDirection
        {
            get
            {
                // Constant buffer 0 holds only this Vector3.
                return this.material.CBuffers[0].GetBufferData<Vector3>(0);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData<Vector3>(value, 0);
            }
        }

        /// <summary>
        /// Gets the public RayleighScatteringCoefficient.
        /// </summary>
        public Vector3 RayleighScatteringCoefficient
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<Vector3>(0);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<Vector3>(value, 0);
            }
        }

        /// <summary>
        /// Gets the public RayleighScaleHeight.
        /// </summary>
        public float RayleighScaleHeight
        {
            get
            {
                // This float at offset 12 fills the fourth lane of the 16-byte row that starts
                // with the Vector3 at 0.
                return this.material.CBuffers[1].GetBufferData<float>(12);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<float>(value, 12);
            }
        }

        /// <summary>
        /// Gets the public SunIntensity.
        /// </summary>
        public float SunIntensity
        {
            get
            {
                // From offset 16, the floats at 16, 20, 24, 28, 32 and 36 are packed 4 bytes apart
                // in buffer 1.
                return this.material.CBuffers[1].GetBufferData<float>(16);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<float>(value, 16);
            }
        }

        /// <summary>
        /// Gets the public PlanetRadiusInKm.
        /// </summary>
        public float PlanetRadiusInKm
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(20);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<float>(value, 20);
            }
        }

        /// <summary>
        /// Gets the public AtmosphereRadiusInKm.
        /// </summary>
        public float AtmosphereRadiusInKm
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(24);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<float>(value, 24);
            }
        }

        /// <summary>
        /// Gets the public MieScatteringCoefficient.
        /// </summary>
        public float MieScatteringCoefficient
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(28);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<float>(value, 28);
            }
        }

        /// <summary>
        /// Gets the public MieScaleHeight.
        /// </summary>
        public float MieScaleHeight
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(32);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<float>(value, 32);
            }
        }

        /// <summary>
        /// Gets the public MiePreferredScatteringDirection.
        /// </summary>
        public float MiePreferredScatteringDirection
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(36);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData<float>(value, 36);
            }
        }
    }
}
