// Plain stand-in: DirectX 11 resources kept in CPU memory (buffers, textures, views, samplers, layouts, shaders, pipelines, queries).
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Vortice.Direct3D11;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.DirectX11
{
    /// <summary>
    /// A buffer whose bytes live in a pinned CPU array (zeroed at creation; the memory of a large
    /// one is only taken as its pages are first written).
    /// </summary>
    public class DX11Buffer : Buffer
    {
        private GCHandle handle;

        public readonly ID3D11Buffer NativeBuffer;

        public readonly ID3D11ShaderResourceView ShaderResourceView;

        public readonly ID3D11UnorderedAccessView UnorderedAccessView;

        public unsafe DX11Buffer(DX11GraphicsContext context, IntPtr data, ref BufferDescription description)
            : base(context, ref description)
        {
            // A zero size still gets a one-byte array here, so creating the buffer does not fail,
            // whereas Direct3D 11 rejects a buffer whose ByteWidth is zero.
            this.handle = GCHandle.Alloc(new byte[Math.Max(1, description.SizeInBytes)], GCHandleType.Pinned);
            this.Data = this.handle.AddrOfPinnedObject();
            if (data != IntPtr.Zero)
            {
                Unsafe.CopyBlockUnaligned((void*)this.Data, (void*)data, description.SizeInBytes);
            }

            this.NativeBuffer = new ID3D11Buffer(this);
            if ((description.Flags & BufferFlags.ShaderResource) != 0)
            {
                this.ShaderResourceView = new ID3D11ShaderResourceView(this);
            }

            if ((description.Flags & BufferFlags.UnorderedAccess) != 0)
            {
                this.UnorderedAccessView = new ID3D11UnorderedAccessView(this);
            }
        }

        /// <summary>
        /// Gets the buffer bytes.
        /// </summary>
        public IntPtr Data { get; private set; }

        public override IntPtr NativePointer => this.Data;

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                this.handle.Free();
                this.Data = IntPtr.Zero;
                this.Disposed = true;
            }
        }
    }

    /// <summary>
    /// A texture whose subresources (mip levels of each array slice, slice after slice) live in
    /// unmanaged CPU memory, allocated on first use.
    /// </summary>
    public class DX11Texture : Texture
    {
        private readonly DX11TextureView defaultView;
        private IntPtr data;

        public unsafe DX11Texture(DX11GraphicsContext context, DataBox[] data, ref TextureDescription description)
            : base(context, ref description)
        {
            this.defaultView = new DX11TextureView(context, this, new TextureViewDescription(description.Format, 0, description.MipLevels, 0, description.ArraySize * description.Faces, description.Width, description.Height));
            if (data != null)
            {
                for (uint i = 0; i < data.Length && i < this.SubresourceCount; i++)
                {
                    var box = data[i];
                    if (box.DataPointer == IntPtr.Zero)
                    {
                        continue;
                    }

                    var layout = this.GetSubresourceLayout(i);
                    var sourceRowPitch = box.RowPitch != 0 ? box.RowPitch : layout.RowPitch;
                    var sourceSlicePitch = box.SlicePitch != 0 ? box.SlicePitch : layout.SlicePitch;
                    var rows = layout.SlicePitch / layout.RowPitch;
                    for (uint z = 0; z < layout.Size / layout.SlicePitch; z++)
                    {
                        for (uint y = 0; y < rows; y++)
                        {
                            Unsafe.CopyBlockUnaligned(
                                (byte*)this.Data + layout.Offset + (z * layout.SlicePitch) + (y * layout.RowPitch),
                                (byte*)box.DataPointer + (z * sourceSlicePitch) + (y * sourceRowPitch),
                                Math.Min(layout.RowPitch, sourceRowPitch));
                        }
                    }
                }
            }
        }

        public DX11TextureView DefaultViewDX11 => this.defaultView;

        public override TextureView DefaultView => this.defaultView;

        /// <summary>
        /// Gets the texture bytes, all subresources one after another.
        /// </summary>
        public unsafe IntPtr Data
        {
            get
            {
                if (this.data == IntPtr.Zero)
                {
                    var size = this.GetSubresourceLayout(this.SubresourceCount).Offset;
                    this.data = Marshal.AllocHGlobal((int)Math.Max(1, size));
                    Unsafe.InitBlockUnaligned((void*)this.data, 0, size);
                }

                return this.data;
            }
        }

        public override IntPtr NativePointer => this.data;

        /// <summary>
        /// Gets the number of subresources: mip levels times array slices (and cube faces).
        /// </summary>
        public uint SubresourceCount => Math.Max(1, this.Description.MipLevels) * Math.Max(1, this.Description.ArraySize * this.Description.Faces);

        /// <summary>
        /// Gets where a subresource (mip + slice * mipLevels) starts and its pitches. Index
        /// <see cref="SubresourceCount"/> gives the total size as its offset.
        /// </summary>
        public (uint Offset, uint Size, uint RowPitch, uint SlicePitch) GetSubresourceLayout(uint subresource)
        {
            uint mipLevels = Math.Max(1, this.Description.MipLevels);
            uint offset = 0;
            for (uint i = 0; ; i++)
            {
                var (size, rowPitch, slicePitch) = this.GetMipSize(i % mipLevels);
                if (i == subresource)
                {
                    return (offset, size, rowPitch, slicePitch);
                }

                offset += size;
            }
        }

        private (uint Size, uint RowPitch, uint SlicePitch) GetMipSize(uint mip)
        {
            ref var d = ref this.Description;
            var format = d.Format;
            var (blockWidth, blockHeight) = format.GetBlockSize();
            uint width = Math.Max(1, d.Width >> (int)mip);
            uint height = Math.Max(1, d.Height >> (int)mip);
            uint depth = Math.Max(1, d.Depth >> (int)mip);
            uint rowPitch = Math.Max(1, (width + blockWidth - 1) / blockWidth) * format.GetBlockSizeInBytes();
            uint slicePitch = rowPitch * Math.Max(1, (height + blockHeight - 1) / blockHeight);
            return (slicePitch * depth, rowPitch, slicePitch);
        }

        public override void Dispose()
        {
            if (!this.Disposed)
            {
                if (this.data != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.data);
                    this.data = IntPtr.Zero;
                }

                this.Disposed = true;
            }
        }
    }

    public class DX11TextureView : TextureView
    {
        public readonly ID3D11ShaderResourceView ShaderResourceView;

        public readonly ID3D11UnorderedAccessView UnorderedAccessView;

        public DX11TextureView(DX11GraphicsContext context, Texture texture, TextureViewDescription description)
            : base(context, texture, ref description)
        {
            if ((texture.Description.Flags & TextureFlags.ShaderResource) != 0)
            {
                this.ShaderResourceView = new ID3D11ShaderResourceView(this);
            }

            if ((texture.Description.Flags & TextureFlags.UnorderedAccess) != 0)
            {
                this.UnorderedAccessView = new ID3D11UnorderedAccessView(this);
            }
        }

        public override IntPtr NativePointer => IntPtr.Zero;

        public override void Dispose()
        {
            this.Disposed = true;
        }
    }

    public class DX11SamplerState : SamplerState
    {
        public readonly ID3D11SamplerState NativeSampler;

        public DX11SamplerState(DX11GraphicsContext context, ref SamplerStateDescription description)
            : base(context, ref description)
        {
            this.NativeSampler = new ID3D11SamplerState(this);
        }

        public override IntPtr NativePointer => IntPtr.Zero;

        public override void Dispose()
        {
            this.Disposed = true;
        }
    }

    public class DX11FrameBuffer : FrameBuffer
    {
        public DX11FrameBuffer(FrameBufferAttachment? depthTarget, FrameBufferAttachment[] colorTargets, bool managed = true)
            : base(depthTarget, colorTargets, managed)
        {
        }
    }

    public class DX11ResourceLayout : ResourceLayout
    {
        public DX11ResourceLayout(ref ResourceLayoutDescription description)
            : base(ref description)
        {
        }

        public override void Dispose()
        {
        }
    }

    public class DX11Shader : Shader
    {
        /// <summary>
        /// This stub makes no native shader object from the description and its Dispose releases
        /// nothing, unlike the Direct3D 11 backend, which creates and releases a native shader.
        /// </summary>
        public DX11Shader(DX11GraphicsContext context, ref ShaderDescription description)
            : base(context, ref description)
        {
        }

        public override string Name { get; set; }

        public override void Dispose()
        {
        }
    }

    public class DX11GraphicsPipelineState : GraphicsPipelineState
    {
        /// <summary>
        /// This stub creates no Direct3D 11 state objects (rasterizer, blend, depth-stencil, input
        /// layout) from the description, and its Dispose releases nothing.
        /// </summary>
        public DX11GraphicsPipelineState(ref GraphicsPipelineDescription description)
            : base(ref description)
        {
        }

        public override void Dispose()
        {
        }
    }

    public class DX11ComputePipelineState : ComputePipelineState
    {
        public DX11ComputePipelineState(ref ComputePipelineDescription description)
            : base(ref description)
        {
        }

        public override string Name { get; set; }

        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// Timestamp queries hold the CPU clock at the moment the command is recorded.
    /// </summary>
    public class DX11QueryHeap : QueryHeap
    {
        public readonly ulong[] Values;

        public DX11QueryHeap(DX11GraphicsContext context, ref QueryHeapDescription description)
            : base(context, ref description)
        {
            this.Values = new ulong[description.QueryCount];
        }

        public void WriteTimestamp(uint index)
        {
            // This stores Stopwatch ticks, counted at Stopwatch.Frequency per second, where a
            // Direct3D 11 timestamp query gives GPU clock ticks.
            this.Values[index] = (ulong)Stopwatch.GetTimestamp();
        }

        public override bool ReadData(uint startIndex, uint count, ulong[] results)
        {
            // A Direct3D 11 query can report that its data is not ready yet, but this stub always
            // returns true, and entries that were never written read as zero.
            Array.Copy(this.Values, startIndex, results, 0, count);
            return true;
        }

        public override void Dispose()
        {
        }
    }
}
