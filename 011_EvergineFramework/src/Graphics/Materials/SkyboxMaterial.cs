/*
 * Wraps a Material and maps typed properties onto fixed positions in its constant buffers and its
 * first texture and sampler slot. Buffer 0 holds two per-object matrices, buffer 1 holds
 * per-camera values, and buffer 2 holds the intensity. Each property reads or writes its slot
 * directly on the wrapped material, with no directives, no cached state and no required call
 * order.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Mathematics;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics.Materials
{
    /// <summary>
    /// Skybox material.
    /// </summary>
    [MaterialDecorator("dd86a555-371c-4c72-8cf3-c32d5219af74")]
    public class SkyboxMaterial : MaterialDecorator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SkyboxMaterial" /> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        public SkyboxMaterial(Effect effect)
            : base(new Material(effect))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SkyboxMaterial" /> class.
        /// </summary>
        /// <param name="material">The material.</param>
        public SkyboxMaterial(Material material)
            : base(material)
        {
        }

        public Matrix4x4 PerObject_World
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(0);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 0);
            }
        }

        public Matrix4x4 PerObject_WorldViewProj
        {
            get
            {
                // A 4x4 float matrix spans 64 bytes, so the second matrix starts right after
                // PerObject_World at 0.
                return this.material.CBuffers[0].GetBufferData<Matrix4x4>(64);
            }

            set
            {
                this.material.CBuffers[0].SetBufferData(value, 64);
            }
        }

        public float PerCamera_Exposure
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(0);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 0);
            }
        }

        public int PerCamera_EyeCount
        {
            get
            {
                // Read as an int, not a float, so it must be written through this property or with
                // an int value to keep the buffer bits meaningful.
                return this.material.CBuffers[1].GetBufferData<int>(4);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 4);
            }
        }

        public float PerCamera_IblLuminance
        {
            get
            {
                return this.material.CBuffers[1].GetBufferData<float>(8);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 8);
            }
        }

        public Matrix4x4 PerCamera_MultiviewViewProj
        {
            get
            {
                // Starts at 16 rather than 12: the three scalars fill offsets 0 to 11, and the
                // matrix begins on the next 16-byte boundary.
                return this.material.CBuffers[1].GetBufferData<Matrix4x4>(16);
            }

            set
            {
                this.material.CBuffers[1].SetBufferData(value, 16);
            }
        }

        public float Parameters_Intensity
        {
            get
            {
                return this.material.CBuffers[2].GetBufferData<float>(0);
            }

            set
            {
                this.material.CBuffers[2].SetBufferData(value, 0);
            }
        }

        public Texture Texture
        {
            get
            {
                return this.material.TextureSlots[0].Texture;
            }

            set
            {
                // The texture and sampler both use slot 0, and setting either changes only that
                // slot.
                this.material.SetTexture(value, 0);
            }
        }

        public SamplerState TextureSampler
        {
            get
            {
                return this.material.SamplerSlots[0].Sampler;
            }

            set
            {
                this.material.SetSampler(value, 0);
            }
        }
    }
}
