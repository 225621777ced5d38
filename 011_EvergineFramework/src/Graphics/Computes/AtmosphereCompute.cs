/*
 * Wraps an atmosphere compute effect so that its shader inputs can be read and written as typed C#
 * properties. Each scalar or vector property reads or writes a fixed byte offset inside one of the
 * inherited material's constant buffers. The texture property binds the unordered-access slot that
 * the shader writes its result into. The Effect constructor builds a new ComputeTask around the
 * effect, while the other constructor decorates a task the caller already has.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Computes
{
    [MaterialDecorator("df2ab68e-2005-4a33-af58-1f9bcf68fe27")]
    public class AtmosphereCompute : ComputeTaskDecorator
    {
        public AtmosphereCompute(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        public AtmosphereCompute(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        // Vector3: SunDirection
        public Vector3 SunDirection
        {
            // Constant buffer 0 holds only the sun direction, since no other property here uses
            // that buffer, so writing it leaves buffer 1 untouched.
            get { return this.material.CBuffers[0].GetBufferData<Vector3>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        // Vector3: RayleighScatteringCoefficient
        public Vector3 RayleighScatteringCoefficient
        {
            get { return this.material.CBuffers[1].GetBufferData<Vector3>(0); }
            set { this.material.CBuffers[1].SetBufferData(value, 0); }
        }

        // Float: RayleighScaleHeight
        public float RayleighScaleHeight
        {
            // Offset 12 follows the 12-byte Vector3 at offset 0, so the scattering coefficient and
            // this height share the first 16 bytes of buffer 1.
            get { return this.material.CBuffers[1].GetBufferData<float>(12); }
            set { this.material.CBuffers[1].SetBufferData(value, 12); }
        }

        // Float: SunIntensity
        public float SunIntensity
        {
            // From offset 16 on, the floats sit 4 bytes apart (16, 20, 24, 28, 32, 36), so buffer
            // 1 spans at least 40 bytes and a new field must not reuse any of these offsets.
            get { return this.material.CBuffers[1].GetBufferData<float>(16); }
            set { this.material.CBuffers[1].SetBufferData(value, 16); }
        }

        // Float: PlanetRadiusInKm
        public float PlanetRadiusInKm
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(20); }
            set { this.material.CBuffers[1].SetBufferData(value, 20); }
        }

        // Float: AtmosphereRadiusInKm
        public float AtmosphereRadiusInKm
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(24); }
            set { this.material.CBuffers[1].SetBufferData(value, 24); }
        }

        // Float: MieScatteringCoefficient
        public float MieScatteringCoefficient
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(28); }
            set { this.material.CBuffers[1].SetBufferData(value, 28); }
        }

        // Float: MieScaleHeight
        public float MieScaleHeight
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(32); }
            set { this.material.CBuffers[1].SetBufferData(value, 32); }
        }

        // Float: MiePreferredScatteringDirection
        public float MiePreferredScatteringDirection
        {
            get { return this.material.CBuffers[1].GetBufferData<float>(36); }
            set { this.material.CBuffers[1].SetBufferData(value, 36); }
        }

        // Out UATexture2D<Vector4>: ResultTexture
        public Texture Output
        {
            get { return this.material.UABuffers[0].UATexture; }
            // The getter reads the texture back from UA slot 0 of the material, and the setter
            // binds through SetUATexture at that same index.
            set { this.material.SetUATexture(value, 0); }
        }
    }
}
