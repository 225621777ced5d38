using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Computes
{
    /// <summary>
    ///  WindCompute Material Decorator.
    /// </summary>
    public class WindCompute : ComputeTaskDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindCompute"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public WindCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindCompute" /> class.
        /// </summary>
        /// <param name="computeTask">The ComputeTask.</param>
        public WindCompute(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        /// <summary>
        /// Gets or sets the Position.
        /// </summary>
        public Vector3 Matrices_Position
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(0);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the EllapsedTime.
        /// </summary>
        public float Matrices_EllapsedTime
        {
            get
            {
                // EllapsedTime fills bytes 12 to 15, after the Vector3 Position at 0 to 11.
                return this.material.CBuffers[0].GetBufferData<float>(12);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 12);
            }
        }

        /// <summary>
        /// Gets or sets the Direction.
        /// </summary>
        public Vector3 Matrices_Direction
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Vector3>(16);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 16);
            }
        }

        /// <summary>
        /// Gets or sets the Padding.
        /// </summary>
        public float Matrices_Padding
        {
            get
            {
                // Padding at byte 28 completes the row of Direction (16 to 27) so the matrix
                // begins aligned at 32.
                return this.material.CBuffers[0].GetBufferData<float>(28);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 28);
            }
        }

        /// <summary>
        /// Gets or sets the ParticlesWorldInverse.
        /// </summary>
        public Matrix4x4 Matrices_ParticlesWorldInverse
        {
            get
            {
                // This matrix occupies bytes 32 to 95 of CBuffers[0].
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(32);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 32);
            }
        }

        /// <summary>
        /// Gets or sets the Strength.
        /// </summary>
        public float ParamsBuffer_Strength
        {
            get
            {
                // Offsets restart at 0 here because CBuffers[1] is a separate buffer; the four
                // fields fill one 16-byte row.
                return this.material.CBuffers[1].GetBufferData<float>(0);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the Range.
        /// </summary>
        public float ParamsBuffer_Range
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(4);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 4);
            }
        }

        /// <summary>
        /// Gets or sets the MaxParticles.
        /// </summary>
        public uint ParamsBuffer_MaxParticles
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<uint>(8);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 8);
            }
        }

        /// <summary>
        /// Gets or sets the TimeFactor.
        /// </summary>
        public float ParamsBuffer_TimeFactor
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(12);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 12);
            }
        }

        /// <summary>
        /// Gets or sets the ParticleBuffer.
        /// </summary>
        public Buffer ParticleBuffer
        {
            get
            {
                return this.material.UABuffers[0].UABuffer;
            }

            set
            {
                this.material.SetUABuffer(value, 0);
            }
        }
    }
}
