/*
 * Binds the parameters of a particle drag compute effect. Constant buffer 0 holds a position, an
 * elapsed time and an inverse particle-world matrix. Buffer 1 holds a strength, a range, a
 * particle count and a time factor. The shader updates the particle buffer bound at UA slot 0.
 * Unlike most decorators in this folder, the class has no MaterialDecorator attribute.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Computes
{
    public class DragCompute : ComputeTaskDecorator
    {
        public DragCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        public DragCompute(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        // Vector3: Matrices.Position
        public Vector3 Matrices_Position
        {
            get { return this.material.CBuffers[0].GetBufferData<Vector3>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        // Single: Matrices.EllapsedTime
        public float Matrices_EllapsedTime
        {
            // Offset 12 packs the time into the 16-byte row that the Vector3 at offset 0 starts.
            get { return this.material.CBuffers[0].GetBufferData<float>(12); }
            set { this.material.CBuffers[0].SetBufferData(value, 12); }
        }

        // Matrix: Matrices.ParticlesWorldInverse
        public Matrix4x4 Matrices_ParticlesWorldInverse
        {
            // The matrix starts at the next 16-byte boundary and takes 64 bytes, so it ends at
            // offset 80.
            get { return this.material.CBuffers[0].GetBufferData<Matrix4x4>(16); }
            set { this.material.CBuffers[0].SetBufferData(value, 16); }
        }

        // Single: ParamsBuffer.Strength
        public float ParamsBuffer_Strength
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(0); }
            set { this.material.CBuffers[1].SetBufferData(value, 0); }
        }

        // Single: ParamsBuffer.Range
        public float ParamsBuffer_Range
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(4); }
            set { this.material.CBuffers[1].SetBufferData(value, 4); }
        }

        // UInt32: ParamsBuffer.MaxParticles
        public uint ParamsBuffer_MaxParticles
        {
            // Buffer 1 holds four 4-byte values at offsets 0, 4, 8 and 12, exactly 16 bytes. This
            // one is read and written as an unsigned integer, not a float, so its generic type
            // must stay uint.
            get { return this.material.CBuffers[1].GetBufferData<uint>(8); }
            set { this.material.CBuffers[1].SetBufferData(value, 8); }
        }

        // Single: ParamsBuffer.TimeFactor
        public float ParamsBuffer_TimeFactor
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(12); }
            set { this.material.CBuffers[1].SetBufferData(value, 12); }
        }

        // Out PPAPPX_ParticleGPU[]: ParticleBuffer
        public Buffer ParticleBuffer
        {
            get { return this.material.UABuffers[0].UABuffer; }
            set { this.material.SetUABuffer(value, 0); }
        }
    }
}
