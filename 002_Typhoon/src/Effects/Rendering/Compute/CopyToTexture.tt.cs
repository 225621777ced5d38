/*
 * Gives named access to a compute task that binds three read-only buffers and two writable
 * textures. The scalar fields sit at fixed byte offsets in constant buffer 0. RGBuffer, BSBuffer
 * and DepthBuffer are structured slots 0–2, and Output and WritableDepthTexture are UA texture
 * slots 0 and 1. Setters write straight into the wrapped material and getters read back from it,
 * so nothing is cached here.
 */
namespace Typhoon.Effects.Rendering.Compute
{
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics;
    using Evergine.Framework.Graphics.Effects;
    using Evergine.Mathematics;
    using System;
    
    
    [global::Evergine.Framework.Graphics.MaterialDecoratorAttribute("16ee30b8-d6c3-447f-990a-380f7d05d310")]
    public class CopyToTexture : ComputeTaskDecorator
    {
        /// <summary>
        /// Builds a fresh ComputeTask from the effect for this decorator to wrap.
        /// </summary>
        public CopyToTexture(Evergine.Framework.Graphics.Effects.Effect effect) : 
                base(new Evergine.Framework.Graphics.ComputeTask(effect))
        {
        }

        public CopyToTexture(Evergine.Framework.Graphics.ComputeTask computeTask) : 
                base(computeTask)
        {
        }

        /// <summary>
        /// This layout starts at 0: ScreenSize takes 0–7, so NumPixels sits at 8 and PixelSize at
        /// 12.
        /// </summary>
        public UInt2 ParamsBuffer_ScreenSize
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<UInt2>(0);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<UInt2>(value, 0);
            }
        }

        public uint ParamsBuffer_NumPixels
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(8);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 8);
            }
        }

        public uint ParamsBuffer_PixelSize
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<uint>(12);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<uint>(value, 12);
            }
        }

        /// <summary>
        /// Near (16) and Far (20) share the second 16-byte row. They are separate offsets from the
        /// same-named fields on the other tasks, so each task needs its own values set.
        /// </summary>
        public float ParamsBuffer_Near
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<float>(16);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<float>(value, 16);
            }
        }

        public float ParamsBuffer_Far
        {
            get
            {
                return this.material.CBuffers[0].GetBufferData<float>(20);
            }
            set
            {
                this.material.CBuffers[0].SetBufferData<float>(value, 20);
            }
        }

        public Evergine.Common.Graphics.Buffer RGBuffer
        {
            get
            {
                return this.material.TextureSlots[0].StructuredBuffer;
            }
            set
            {
                this.material.SetSBuffer(value, 0);
            }
        }

        public Evergine.Common.Graphics.Buffer BSBuffer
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
        /// DepthBuffer is structured slot 2 here but UA slot 0 on ComputeDepth and ReprojectDepth,
        /// so the index belongs to this task's layout only.
        /// </summary>
        public Evergine.Common.Graphics.Buffer DepthBuffer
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
        /// These are textures, so they bind with SetUATexture and read back through UATexture
        /// rather than UABuffer.
        /// </summary>
        public Evergine.Common.Graphics.Texture Output
        {
            get
            {
                return this.material.UABuffers[0].UATexture;
            }
            set
            {
                this.material.SetUATexture(value, 0);
            }
        }

        public Evergine.Common.Graphics.Texture WritableDepthTexture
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
    }
}
