using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Computes
{
    /// <summary>
    ///  SkinningCompute Material Decorator.
    /// </summary>
    public class SkinningCompute : ComputeTaskDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SkinningCompute"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public SkinningCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkinningCompute" /> class.
        /// </summary>
        /// <param name="computeTask">The ComputeTask.</param>
        public SkinningCompute(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        /// <summary>
        /// Gets or sets the PositionOffset.
        /// </summary>
        public int Params_PositionOffset
        {
            get
            {
                // Each offset is an int at a 4-byte step; e.g. NormalOffset is at byte 4 and
                // TangentOffset at byte 8.
                return this.material.CBuffers[0].GetBufferData<int>(0);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the NormalOffset.
        /// </summary>
        public int Params_NormalOffset
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(4);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 4);
            }
        }

        /// <summary>
        /// Gets or sets the TangentOffset.
        /// </summary>
        public int Params_TangentOffset
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(8);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 8);
            }
        }

        /// <summary>
        /// Gets or sets the BlendIndicesOffset.
        /// </summary>
        public int Params_BlendIndicesOffset
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(12);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 12);
            }
        }

        /// <summary>
        /// Gets or sets the BlendWeightsOffset.
        /// </summary>
        public int Params_BlendWeightsOffset
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(16);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 16);
            }
        }

        /// <summary>
        /// Gets or sets the NumVertices.
        /// </summary>
        public uint Params_NumVertices
        {
            get
            {
                // NumVertices at byte 20 separates the first blend index/weight pair at 12 and 16
                // from the later pairs starting at 24.
                return this.material.CBuffers[0].GetBufferData<uint>(20);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 20);
            }
        }

        /// <summary>
        /// Gets or sets the BlendIndicesOffset2.
        /// </summary>
        public int Params_BlendIndicesOffset2
        {
            get
            {
                // Pairs 2 to 5 alternate index then weight at 8-byte strides: pair 2 at 24/28,
                // pair 3 at 32/36, up to pair 5 at 48/52.
                return this.material.CBuffers[0].GetBufferData<int>(24);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 24);
            }
        }

        /// <summary>
        /// Gets or sets the BlendWeightsOffset2.
        /// </summary>
        public int Params_BlendWeightsOffset2
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(28);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 28);
            }
        }

        /// <summary>
        /// Gets or sets the BlendIndicesOffset3.
        /// </summary>
        public int Params_BlendIndicesOffset3
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(32);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 32);
            }
        }

        /// <summary>
        /// Gets or sets the BlendWeightsOffset3.
        /// </summary>
        public int Params_BlendWeightsOffset3
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(36);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 36);
            }
        }

        /// <summary>
        /// Gets or sets the BlendIndicesOffset4.
        /// </summary>
        public int Params_BlendIndicesOffset4
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(40);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 40);
            }
        }

        /// <summary>
        /// Gets or sets the BlendWeightsOffset4.
        /// </summary>
        public int Params_BlendWeightsOffset4
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(44);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 44);
            }
        }

        /// <summary>
        /// Gets or sets the BlendIndicesOffset5.
        /// </summary>
        public int Params_BlendIndicesOffset5
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(48);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 48);
            }
        }

        /// <summary>
        /// Gets or sets the BlendWeightsOffset5.
        /// </summary>
        public int Params_BlendWeightsOffset5
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<int>(52);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 52);
            }
        }

        /// <summary>
        /// Gets or sets the BoneBuffer.
        /// </summary>
        public Buffer BoneBuffer
        {
            get
            {
                // BoneBuffer is slot 0, followed by position, normal and tangent in slots 1 to 3.
                return this.material.TextureSlots[0].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the PositionBuffer.
        /// </summary>
        public Buffer PositionBuffer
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
        /// Gets or sets the NormalBuffer.
        /// </summary>
        public Buffer NormalBuffer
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
        /// Gets or sets the TangentBuffer.
        /// </summary>
        public Buffer TangentBuffer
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
        /// Gets or sets the BoneIndicesBuffer.
        /// </summary>
        public Buffer BoneIndicesBuffer
        {
            get
            {
                // Bone index/weight buffers fill slots 4 to 13 in pairs; set N (N ≥ 2) has indices
                // at slot 2N+2 and weights at 2N+3.
                return this.material.TextureSlots[4].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 4);
            }
        }

        /// <summary>
        /// Gets or sets the BoneWeightsBuffer.
        /// </summary>
        public Buffer BoneWeightsBuffer
        {
            get
            {
                return this.material.TextureSlots[5].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 5);
            }
        }

        /// <summary>
        /// Gets or sets the BoneIndicesBuffer2.
        /// </summary>
        public Buffer BoneIndicesBuffer2
        {
            get
            {
                return this.material.TextureSlots[6].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 6);
            }
        }

        /// <summary>
        /// Gets or sets the BoneWeightsBuffer2.
        /// </summary>
        public Buffer BoneWeightsBuffer2
        {
            get
            {
                return this.material.TextureSlots[7].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 7);
            }
        }

        /// <summary>
        /// Gets or sets the BoneIndicesBuffer3.
        /// </summary>
        public Buffer BoneIndicesBuffer3
        {
            get
            {
                return this.material.TextureSlots[8].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 8);
            }
        }

        /// <summary>
        /// Gets or sets the BoneWeightsBuffer3.
        /// </summary>
        public Buffer BoneWeightsBuffer3
        {
            get
            {
                return this.material.TextureSlots[9].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 9);
            }
        }

        /// <summary>
        /// Gets or sets the BoneIndicesBuffer4.
        /// </summary>
        public Buffer BoneIndicesBuffer4
        {
            get
            {
                return this.material.TextureSlots[10].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 10);
            }
        }

        /// <summary>
        /// Gets or sets the BoneWeightsBuffer4.
        /// </summary>
        public Buffer BoneWeightsBuffer4
        {
            get
            {
                return this.material.TextureSlots[11].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 11);
            }
        }

        /// <summary>
        /// Gets or sets the BoneIndicesBuffer5.
        /// </summary>
        public Buffer BoneIndicesBuffer5
        {
            get
            {
                return this.material.TextureSlots[12].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 12);
            }
        }

        /// <summary>
        /// Gets or sets the BoneWeightsBuffer5.
        /// </summary>
        public Buffer BoneWeightsBuffer5
        {
            get
            {
                return this.material.TextureSlots[13].StructuredBuffer;
            }

            set
            {
                this.material.SetSBuffer(value, 13);
            }
        }

        /// <summary>
        /// Gets or sets the OutputPositionBuffer.
        /// </summary>
        public Buffer OutputPositionBuffer
        {
            get
            {
                // The output position, normal and tangent buffers use UABuffers 0 to 2 in the same
                // order as the input buffers in slots 1 to 3.
                return this.material.UABuffers[0].UABuffer;
            }

            set
            {
                this.material.SetUABuffer(value, 0);
            }
        }

        /// <summary>
        /// Gets or sets the OutputNormalBuffer.
        /// </summary>
        public Buffer OutputNormalBuffer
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

        /// <summary>
        /// Gets or sets the OutputTangentBuffer.
        /// </summary>
        public Buffer OutputTangentBuffer
        {
            get
            {
                return this.material.UABuffers[2].UABuffer;
            }

            set
            {
                this.material.SetUABuffer(value, 2);
            }
        }
    }
}
