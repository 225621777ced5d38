// Plain stand-in: the DirectX 11 resource factory; it makes the CPU-memory resources of the stand-in context.
using System;
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.DirectX11
{
    public class DX11ResourceFactory : ResourceFactory
    {
        private readonly DX11GraphicsContext context;

        public DX11ResourceFactory(DX11GraphicsContext context)
        {
            this.context = context;
        }

        protected override GraphicsContext GraphicsContext => this.context;

        /// <summary>
        /// Buffers and textures made here keep their bytes in CPU memory, unlike Evergine's DirectX
        /// 11 factory, which creates Direct3D 11 resources on the device.
        /// </summary>
        public override Buffer CreateBuffer(IntPtr data, ref BufferDescription description, string debugName = null)
        {
            return new DX11Buffer(this.context, data, ref description) { Name = debugName };
        }

        public override Texture CreateTexture(DataBox[] data, ref TextureDescription description, string debugName = null)
        {
            return new DX11Texture(this.context, data, ref description) { Name = debugName };
        }

        public override TextureView CreateTextureView(Texture texture, ref TextureViewDescription description, string debugName = null)
        {
            return new DX11TextureView(this.context, texture, description) { Name = debugName };
        }

        public override SamplerState CreateSamplerState(ref SamplerStateDescription description)
        {
            return new DX11SamplerState(this.context, ref description);
        }

        public override FrameBuffer CreateFrameBuffer(FrameBufferAttachment? depthTarget, FrameBufferAttachment[] colorTargets, bool managed = true, bool createColorResolvedAttachments = false)
        {
            if (createColorResolvedAttachments && colorTargets != null)
            {
                for (int i = 0; i < colorTargets.Length; i++)
                {
                    var texture = colorTargets[i].Texture;
                    if (texture != null && texture.Description.SampleCount != TextureSampleCount.None && colorTargets[i].ResolvedTexture == null)
                    {
                        var resolvedDescription = texture.Description;
                        resolvedDescription.SampleCount = TextureSampleCount.None;
                        colorTargets[i].ResolvedTexture = this.CreateTexture(ref resolvedDescription);
                    }
                }
            }

            return new DX11FrameBuffer(depthTarget, colorTargets, managed);
        }

        public override ResourceLayout CreateResourceLayout(ref ResourceLayoutDescription description)
        {
            return new DX11ResourceLayout(ref description);
        }

        public override ResourceSet CreateResourceSet(ref ResourceSetDescription description)
        {
            return new DX11ResourceSet(this.context, ref description);
        }

        public override GraphicsPipelineState CreateGraphicsPipeline(ref GraphicsPipelineDescription description)
        {
            return new DX11GraphicsPipelineState(ref description);
        }

        public override ComputePipelineState CreateComputePipeline(ref ComputePipelineDescription description)
        {
            return new DX11ComputePipelineState(ref description);
        }

        public override Shader CreateShader(ref ShaderDescription description)
        {
            return new DX11Shader(this.context, ref description);
        }

        public override CommandQueue CreateCommandQueue(CommandQueueType queueType = CommandQueueType.Graphics)
        {
            return new DX11CommandQueue(this.context, queueType);
        }

        public override QueryHeap CreateQueryHeap(ref QueryHeapDescription description)
        {
            return new DX11QueryHeap(this.context, ref description);
        }
    }
}
