using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Computes
{
    /// <summary>
    ///  PointAttractorCompute Material Decorator.
    /// </summary>
    [MaterialDecorator("f79873b0-80c4-49ef-b7ae-2044b59c5324")]
    public class PointAttractorCompute : ComputeTaskDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PointAttractorCompute"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public PointAttractorCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointAttractorCompute" /> class.
        /// </summary>
        /// <param name="computeTask">The ComputeTask.</param>
        public PointAttractorCompute(ComputeTask computeTask)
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
                // Position is a Vector3 at byte 0 of CBuffers[0], taking bytes 0 to 11, so
                // EllapsedTime packs into the last four bytes of that 16-byte row at offset 12.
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
                return this.material.CBuffers[0].GetBufferData<float>(12);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 12);
            }
        }

        /// <summary>
        /// Gets or sets the ParticlesWorldInverse.
        /// </summary>
        public Matrix4x4 Matrices_ParticlesWorldInverse
        {
            get
            {
                // This matrix starts at byte 16 and spans 64 bytes (16 floats × 4), ending at byte
                // 79, so the next matrix begins at 80.
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(16);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 16);
            }
        }

        /// <summary>
        /// Gets or sets the SKRootJoint.
        /// </summary>
        public Matrix4x4 Matrices_SKRootJoint
        {
            get
            {
                // This matrix occupies bytes 80 to 143 of CBuffers[0], the last field the getters
                // here read from that buffer.
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(80);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 80);
            }
        }

        /// <summary>
        /// Gets or sets the Strength.
        /// </summary>
        public float ParamsBuffer_Strength
        {
            get
            {
                // CBuffers[1] is a separate constant buffer, so its offsets restart at 0
                // independent of the matrices buffer.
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
                // MaxParticles is read as uint and not float; the type at each offset must match
                // the shader's declaration or the bits are misread.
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
        /// Gets or sets the CutoutRange.
        /// </summary>
        public float ParamsBuffer_CutoutRange
        {
            get
            {
                // The cutout fields continue the packing at 16 and 20, directly after TimeFactor
                // at 12, with no gap.
                return this.material.CBuffers[1].GetBufferData<float>(16);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 16);
            }
        }

        /// <summary>
        /// Gets or sets the CutoutStrength.
        /// </summary>
        public float ParamsBuffer_CutoutStrength
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(20);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 20);
            }
        }

        /// <summary>
        /// Gets or sets the NumEntityVertices.
        /// </summary>
        public uint ParamsBuffer_NumEntityVertices
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<uint>(24);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 24);
            }
        }

        /// <summary>
        /// Gets or sets the NumEntityIndices.
        /// </summary>
        public uint ParamsBuffer_NumEntityIndices
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<uint>(28);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 28);
            }
        }

        /// <summary>
        /// Gets or sets the NumSKPositions.
        /// </summary>
        public uint ParamsBuffer_NumSKPositions
        {
            get
            {
                // NumSKPositions at byte 32 is the last field read from CBuffers[1], opening a
                // third 16-byte row of the buffer.
                return this.material.CBuffers[1].GetBufferData<uint>(32);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 32);
            }
        }

        /// <summary>
        /// Gets or sets the EntityVertices.
        /// </summary>
        public Buffer EntityVertices
        {
            get
            {
                // Structured buffers share TextureSlots indexing with textures; slots 0 to 3 here
                // must match the shader's read-only bindings in order.
                return this.material.TextureSlots[0].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the EntityIndices.
        /// </summary>
        public Buffer EntityIndices
        {
            get
            {
                return this.material.TextureSlots[1].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 1);
            }
        }

        /// <summary>
        /// Gets or sets the EntityTransforms.
        /// </summary>
        public Buffer EntityTransforms
        {
            get
            {
                return this.material.TextureSlots[2].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 2);
            }
        }

        /// <summary>
        /// Gets or sets the EntitySKPositions.
        /// </summary>
        public Buffer EntitySKPositions
        {
            get
            {
                return this.material.TextureSlots[3].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 3);
            }
        }

        /// <summary>
        /// Gets or sets the ParticleBuffer.
        /// </summary>
        public Buffer ParticleBuffer
        {
            get
            {
                // ParticleBuffer and ParticleBufferB use UABuffers slots 0 and 1, which the shader
                // can write to, separate from the read-only TextureSlots.
                return this.material.UABuffers[0].UABuffer;
            }

            set
            {
                this.material.SetUABuffer(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the ParticleBufferB.
        /// </summary>
        public Buffer ParticleBufferB
        {
            get
            {
                return this.material.UABuffers[1].UABuffer;
            }

            set
            {
                this.material.SetUABuffer(value, 1);
            }
        }
    }
}
