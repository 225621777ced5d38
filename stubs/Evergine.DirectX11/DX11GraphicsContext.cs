// Plain stand-in: the DirectX 11 graphics context; resources live in CPU memory and nothing runs on a GPU.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.DirectX11
{
    /// <summary>
    /// Graphics context of the DirectX 11 stand-in. Buffers and textures keep their bytes in CPU
    /// memory, so what is written can be mapped and read back; command buffers record what they
    /// are given.
    /// </summary>
    public class DX11GraphicsContext : GraphicsContext
    {
        public DX11GraphicsContext()
        {
            this.Factory = new DX11ResourceFactory(this);
            this.Capabilities = new DX11Capabilities();
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="CreateDevice"/> has run.
        /// </summary>
        public bool IsDeviceCreated { get; private set; }

        public override GraphicsBackend BackendType => GraphicsBackend.DirectX11;

        public override ulong TimestampFrequency => (ulong)Stopwatch.Frequency;

        public override void CreateDevice(ValidationLayer validationLayer = null)
        {
            this.ValidationLayer = validationLayer;
            var samplerDescription = SamplerStateDescription.Default;
            this.DefaultSampler = this.Factory.CreateSamplerState(ref samplerDescription);
            this.IsDeviceCreated = true;
        }

        public override SwapChain CreateSwapChain(SwapChainDescription description)
        {
            return new DX11SwapChain(this, ref description);
        }

        public override MappedResource MapMemory(GraphicsResource resource, MapMode mode = MapMode.Read, uint subResource = 0)
        {
            switch (resource)
            {
                case DX11Buffer buffer:
                    return new MappedResource(resource, mode, buffer.Data, buffer.Description.SizeInBytes, subResource);
                case DX11Texture texture:
                    var layout = texture.GetSubresourceLayout(subResource);
                    return new MappedResource(resource, mode, texture.Data + (int)layout.Offset, layout.Size, subResource, layout.RowPitch, layout.SlicePitch);
                default:
                    throw new ArgumentException($"{resource?.GetType().Name} can not be mapped.", nameof(resource));
            }
        }

        public override void UnmapMemory(GraphicsResource resource, uint subResource = 0)
        {
            if (resource is DX11Buffer buffer)
            {
                buffer.UpdateCounter++;
            }
        }

        public override unsafe void UpdateBufferData(Buffer buffer, IntPtr source, uint sourceSizeInBytes, uint destinationOffsetInBytes = 0)
        {
            var dx11Buffer = (DX11Buffer)buffer;
            var size = Math.Min(sourceSizeInBytes, dx11Buffer.Description.SizeInBytes - destinationOffsetInBytes);
            Unsafe.CopyBlockUnaligned((byte*)dx11Buffer.Data + destinationOffsetInBytes, (void*)source, size);
            buffer.UpdateCounter++;
        }

        public override unsafe void UpdateTextureData(Texture texture, IntPtr source, uint sourceSizeInBytes, uint subResource)
        {
            var dx11Texture = (DX11Texture)texture;
            var layout = dx11Texture.GetSubresourceLayout(subResource);
            Unsafe.CopyBlockUnaligned((byte*)dx11Texture.Data + layout.Offset, (void*)source, Math.Min(sourceSizeInBytes, layout.Size));
        }

        /// <summary>
        /// Nothing is compiled: the byte code handed back is the UTF-8 text of the source.
        /// </summary>
        public override CompilationResult ShaderCompile(string shaderSource, string entryPoint, ShaderStages stage, CompilerParameters parameters)
        {
            return new CompilationResult(Encoding.UTF8.GetBytes(shaderSource ?? string.Empty), false);
        }

        public override void Dispose()
        {
            this.DefaultSampler?.Dispose();
        }
    }

    /// <summary>
    /// What the stand-in reports it supports: the feature level 11 set.
    /// </summary>
    public class DX11Capabilities : GraphicsContextCapabilities
    {
        public override bool IsComputeShaderSupported => true;

        public override bool IsShadowMapSupported => true;

        public override bool IsSynchronousMemoryMappingSupported => true;

        public override bool FlipProjectionRequired => false;

        public override ClipDepth ClipDepth => ClipDepth.ZeroToOne;

        public override MatrixMajorness MatrixMajorness => MatrixMajorness.RowMajor;

        public override MultiviewStrategy MultiviewStrategy => MultiviewStrategy.None;

        public override bool IsTextureFormatSupported(PixelFormat format) => format != PixelFormat.Unknown;
    }
}
