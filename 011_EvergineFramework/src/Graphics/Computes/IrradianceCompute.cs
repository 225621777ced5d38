/*
 * Binds an irradiance compute effect: an unsigned output size in constant buffer 0, a cube texture
 * and a sampler as inputs, and a texture-array output in UA slot 0.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;

namespace Evergine.Framework.Graphics.Computes
{
    [MaterialDecorator("0a86c4bc-1891-4776-8971-04f894169bc1")]
    public class IrradianceCompute : ComputeTaskDecorator
    {
        public IrradianceCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        public IrradianceCompute(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        // UInt32: Parameters.IrradianceMapSize
        public uint Parameters_IrradianceMapSize
        {
            get { return this.material.CBuffers[0].GetBufferData<uint>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        // TextureCube<Vector4>: SourceTexture
        public Texture SourceTexture
        {
            // Texture, sampler and UA slots are numbered independently, so the source, the sampler
            // and the output can each use index 0 without conflict.
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value, 0); }
        }

        // SamplerState: Sampler
        public SamplerState Sampler
        {
            get { return this.material.SamplerSlots[0].Sampler; }
            set { this.material.SetSampler(value, 0); }
        }

        // Out RWTexture2DArray<Vector4>: OutputIrradiance
        public Texture OutputIrradiance
        {
            // The output is bound as an unordered-access texture through SetUATexture, whereas the
            // source goes through SetTexture.
            get { return this.material.UABuffers[0].UATexture; }
            set { this.material.SetUATexture(value, 0); }
        }
    }
}
