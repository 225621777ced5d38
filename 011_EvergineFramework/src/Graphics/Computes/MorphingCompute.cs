/*
 * Binds a morph-target compute effect. Position, normal and tangent buffers plus the morph data
 * come in as structured buffers, and three output buffers receive the results. Constant buffer 0
 * holds only the morph-target count, and buffer 1 holds the vertex count and three integer
 * offsets. All eleven input buffers share the material's texture slot table at indices 0 to 10 and
 * are read back through each slot's StructuredBuffer field, while the outputs use UA indices 0 to
 * 2. Like DragCompute, the class has no MaterialDecorator attribute.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;

namespace Evergine.Framework.Graphics.Computes
{
    public class MorphingCompute : ComputeTaskDecorator
    {
        public MorphingCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        public MorphingCompute(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        // Int32: WeightsBuffer.NumMorphTargets
        public int WeightsBuffer_NumMorphTargets
        {
            // The count is the only value kept in constant buffer 0, so it can be written without
            // touching the layout of buffer 1.
            get { return this.material.CBuffers[0].GetBufferData<int>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        // Int32: ParamsBuffer.NumVertices
        public int ParamsBuffer_NumVertices
        {
            get { return this.material.CBuffers[1].GetBufferData<int>(0); }
            set { this.material.CBuffers[1].SetBufferData(value, 0); }
        }

        // Int32: ParamsBuffer.PositionOffset
        public int ParamsBuffer_PositionOffset
        {
            // The four integers of buffer 1 sit 4 bytes apart at offsets 0, 4, 8 and 12, filling
            // exactly 16 bytes.
            get { return this.material.CBuffers[1].GetBufferData<int>(4); }
            set { this.material.CBuffers[1].SetBufferData(value, 4); }
        }

        // Int32: ParamsBuffer.NormalOffset
        public int ParamsBuffer_NormalOffset
        {
            get { return this.material.CBuffers[1].GetBufferData<int>(8); }
            set { this.material.CBuffers[1].SetBufferData(value, 8); }
        }

        // Int32: ParamsBuffer.TangentOffset
        public int ParamsBuffer_TangentOffset
        {
            get { return this.material.CBuffers[1].GetBufferData<int>(12); }
            set { this.material.CBuffers[1].SetBufferData(value, 12); }
        }

        // Buffer: PositionBuffer
        public Buffer PositionBuffer
        {
            // Structured buffers are bound with SetSBuffer into the same slot table that textures
            // use, and in this class each index from 0 to 10 is taken by exactly one buffer.
            get { return this.material.TextureSlots[0].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 0); }
        }

        // Buffer: NormalBuffer
        public Buffer NormalBuffer
        {
            get { return this.material.TextureSlots[1].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 1); }
        }

        // Buffer: TangentBuffer
        public Buffer TangentBuffer
        {
            get { return this.material.TextureSlots[2].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 2); }
        }

        // Buffer: MorphPositions
        public Buffer MorphPositions
        {
            // Morph data starts at slot 3, right after the three source buffers. From here the
            // order is positions, normals, tangents, indices and weights, then the three offset
            // buffers at 8, 9 and 10.
            get { return this.material.TextureSlots[3].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 3); }
        }

        // Buffer: MorphNormals
        public Buffer MorphNormals
        {
            get { return this.material.TextureSlots[4].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 4); }
        }

        // Buffer: MorphTangents
        public Buffer MorphTangents
        {
            get { return this.material.TextureSlots[5].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 5); }
        }

        // Buffer: MorphIndices
        public Buffer MorphIndices
        {
            get { return this.material.TextureSlots[6].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 6); }
        }

        // Buffer: MorphWeights
        public Buffer MorphWeights
        {
            get { return this.material.TextureSlots[7].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 7); }
        }

        // Buffer: MorphPositionOffsets
        public Buffer MorphPositionOffsets
        {
            get { return this.material.TextureSlots[8].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 8); }
        }

        // Buffer: MorphNormalOffsets
        public Buffer MorphNormalOffsets
        {
            get { return this.material.TextureSlots[9].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 9); }
        }

        // Buffer: MorphTangentOffsets
        public Buffer MorphTangentOffsets
        {
            get { return this.material.TextureSlots[10].StructuredBuffer; }
            set { this.material.SetSBuffer(value, 10); }
        }

        // Buffer: OutputPositionBuffer
        public Buffer OutputPositionBuffer
        {
            // Each output matches one source stream: position in UA 0, normal in UA 1, tangent in
            // UA 2. These are numbered separately from the texture slots.
            get { return this.material.UABuffers[0].UABuffer; }
            set { this.material.SetUABuffer(value, 0); }
        }

        // Buffer: OutputNormalBuffer
        public Buffer OutputNormalBuffer
        {
            get { return this.material.UABuffers[1].UABuffer; }
            set { this.material.SetUABuffer(value, 1); }
        }

        // Buffer: OutputTangentBuffer
        public Buffer OutputTangentBuffer
        {
            get { return this.material.UABuffers[2].UABuffer; }
            set { this.material.SetUABuffer(value, 2); }
        }
    }
}
