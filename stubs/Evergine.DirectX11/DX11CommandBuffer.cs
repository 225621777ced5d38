// Plain stand-in: DirectX 11 command queue and command buffer; commands are recorded, data copies are done in CPU memory, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.DirectX11
{
    /// <summary>
    /// One recorded command: the name of the command buffer call and its arguments.
    /// </summary>
    public class DX11Command
    {
        public DX11Command(string name, params object[] arguments)
        {
            this.Name = name;
            this.Arguments = arguments;
        }

        public string Name { get; }

        public object[] Arguments { get; }

        public override string ToString() => $"{this.Name}({string.Join(", ", this.Arguments)})";
    }

    /// <summary>
    /// A queue that hands out command buffers; Submit takes the committed ones.
    /// </summary>
    public class DX11CommandQueue : CommandQueue
    {
        private readonly DX11GraphicsContext context;
        private readonly List<DX11CommandBuffer> committed = new List<DX11CommandBuffer>();

        public DX11CommandQueue(DX11GraphicsContext context, CommandQueueType queueType)
        {
            this.context = context;
            this.QueueType = queueType;
        }

        public CommandQueueType QueueType { get; }

        public override string Name { get; set; }

        /// <summary>
        /// Gets the command buffers taken by the latest <see cref="Submit"/>.
        /// </summary>
        public List<DX11CommandBuffer> Submitted { get; private set; } = new List<DX11CommandBuffer>();

        /// <summary>
        /// Gets how many times the queue was submitted.
        /// </summary>
        public int SubmitCount { get; private set; }

        public override CommandBuffer CommandBuffer()
        {
            return new DX11CommandBuffer(this.context, this);
        }

        internal void Commit(DX11CommandBuffer commandBuffer)
        {
            this.committed.Add(commandBuffer);
        }

        /// <summary>
        /// Nothing runs here, unlike Evergine's DirectX 11 queue, which executes the committed
        /// command lists on the Direct3D 11 device; this stub only moves the committed buffers into
        /// Submitted, clears the pending list and counts the call.
        /// </summary>
        public override void Submit()
        {
            this.Submitted = new List<DX11CommandBuffer>(this.committed);
            this.committed.Clear();
            this.SubmitCount++;
        }

        /// <summary>
        /// Commands take effect as they are recorded, so there is nothing to wait for.
        /// </summary>
        public override void WaitIdle()
        {
        }

        public override void Dispose()
        {
            this.committed.Clear();
        }
    }

    /// <summary>
    /// Records every command it is given in <see cref="Commands"/>. Buffer and texture updates
    /// and copies are carried out on the CPU copies at once; draws and dispatches compute nothing.
    /// </summary>
    public class DX11CommandBuffer : CommandBuffer
    {
        private readonly DX11GraphicsContext context;
        private readonly DX11CommandQueue queue;

        public DX11CommandBuffer(DX11GraphicsContext context, DX11CommandQueue queue)
        {
            this.context = context;
            this.queue = queue;
        }

        /// <summary>
        /// Gets the recorded commands, in order.
        /// </summary>
        public List<DX11Command> Commands { get; } = new List<DX11Command>();

        private void Record(string name, params object[] arguments)
        {
            this.Commands.Add(new DX11Command(name, arguments));
        }

        public override void Begin()
        {
            this.Commands.Clear();
        }

        public override void End()
        {
        }

        public override void Commit()
        {
            this.queue.Commit(this);
        }

        public override void BeginDebugMarker(string label) => this.Record(nameof(this.BeginDebugMarker), label);

        public override void EndDebugMarker() => this.Record(nameof(this.EndDebugMarker));

        public override void BeginRenderPass(ref RenderPassDescription description) => this.Record(nameof(this.BeginRenderPass), description.FrameBuffer, description.ClearValue.Flags);

        public override void EndRenderPass() => this.Record(nameof(this.EndRenderPass));

        public override void SetGraphicsPipelineState(GraphicsPipelineState pipelineState) => this.Record(nameof(this.SetGraphicsPipelineState), pipelineState);

        public override void SetComputePipelineState(ComputePipelineState pipelineState) => this.Record(nameof(this.SetComputePipelineState), pipelineState);

        public override void SetResourceSet(ResourceSet resourceSet, uint index = 0, uint[] constantBufferOffsets = null) => this.Record(nameof(this.SetResourceSet), resourceSet, index, constantBufferOffsets?.ToArray());

        public override void SetVertexBuffers(Buffer[] buffers, uint[] offsets = null) => this.Record(nameof(this.SetVertexBuffers), buffers?.ToArray(), offsets?.ToArray());

        public override void SetIndexBuffer(Buffer buffer, IndexFormat format = IndexFormat.UInt16, uint offset = 0) => this.Record(nameof(this.SetIndexBuffer), buffer, format, offset);

        public override void SetViewports(Viewport[] viewports) => this.Record(nameof(this.SetViewports), viewports?.ToArray());

        public override void SetScissorRectangles(Rectangle[] rectangles) => this.Record(nameof(this.SetScissorRectangles), rectangles?.ToArray());

        /// <summary>
        /// Draws and dispatches are only recorded in this stub, while Evergine's DirectX 11 command
        /// buffer issues them to a Direct3D 11 device context.
        /// </summary>
        public override void Draw(uint vertexCount, uint startVertexLocation = 0) => this.Record(nameof(this.Draw), vertexCount, startVertexLocation);

        public override void DrawInstanced(uint vertexCountPerInstance, uint instanceCount, uint startVertexLocation = 0, uint startInstanceLocation = 0) => this.Record(nameof(this.DrawInstanced), vertexCountPerInstance, instanceCount, startVertexLocation, startInstanceLocation);

        public override void DrawIndexed(uint indexCount, uint startIndexLocation = 0, uint baseVertexLocation = 0) => this.Record(nameof(this.DrawIndexed), indexCount, startIndexLocation, baseVertexLocation);

        public override void DrawIndexedInstanced(uint indexCountPerInstance, uint instanceCount, uint startIndexLocation = 0, uint baseVertexLocation = 0, uint startInstanceLocation = 0) => this.Record(nameof(this.DrawIndexedInstanced), indexCountPerInstance, instanceCount, startIndexLocation, baseVertexLocation, startInstanceLocation);

        public override void Dispatch(uint threadGroupCountX, uint threadGroupCountY, uint threadGroupCountZ) => this.Record(nameof(this.Dispatch), threadGroupCountX, threadGroupCountY, threadGroupCountZ);

        public override void UpdateBufferData(Buffer buffer, IntPtr source, uint sourceSizeInBytes, uint destinationOffsetInBytes = 0)
        {
            this.Record(nameof(this.UpdateBufferData), buffer, sourceSizeInBytes, destinationOffsetInBytes);
            this.context.UpdateBufferData(buffer, source, sourceSizeInBytes, destinationOffsetInBytes);
        }

        /// <summary>
        /// Copied at once in CPU memory rather than on the GPU, and clamped to what fits in both
        /// buffers: 64 bytes from offset 48 of a 96-byte source into a large enough destination
        /// copies 48.
        /// </summary>
        public override unsafe void CopyBufferDataTo(Buffer origin, Buffer destination, uint sizeInBytes, uint sourceOffset = 0, uint destinationOffset = 0)
        {
            this.Record(nameof(this.CopyBufferDataTo), origin, destination, sizeInBytes, sourceOffset, destinationOffset);
            var source = (DX11Buffer)origin;
            var target = (DX11Buffer)destination;
            var size = Math.Min(sizeInBytes, Math.Min(source.Description.SizeInBytes - sourceOffset, target.Description.SizeInBytes - destinationOffset));
            Unsafe.CopyBlockUnaligned((byte*)target.Data + destinationOffset, (byte*)source.Data + sourceOffset, size);
            destination.UpdateCounter++;
        }

        /// <summary>
        /// Copied one row of blocks at a time in CPU memory when recorded, where Direct3D 11 copies
        /// on the GPU; a row that would fall outside either subresource is skipped without error.
        /// </summary>
        public override unsafe void CopyTextureDataTo(
            Texture source, uint sourceX, uint sourceY, uint sourceZ, uint sourceMipLevel, uint sourceBaseArray,
            Texture destination, uint destinationX, uint destinationY, uint destinationZ, uint destinationMipLevel, uint destinationBasedArray,
            uint width, uint height, uint depth, uint layerCount)
        {
            this.Record(nameof(this.CopyTextureDataTo), source, destination, sourceMipLevel, destinationMipLevel, width, height);
            var from = (DX11Texture)source;
            var to = (DX11Texture)destination;
            var format = source.Description.Format;
            var (blockWidth, blockHeight) = format.GetBlockSize();
            uint blockBytes = format.GetBlockSizeInBytes();
            for (uint layer = 0; layer < layerCount; layer++)
            {
                var fromLayout = from.GetSubresourceLayout(sourceMipLevel + ((sourceBaseArray + layer) * Math.Max(1, source.Description.MipLevels)));
                var toLayout = to.GetSubresourceLayout(destinationMipLevel + ((destinationBasedArray + layer) * Math.Max(1, destination.Description.MipLevels)));
                uint rowBytes = Math.Min(Math.Max(1, (width + blockWidth - 1) / blockWidth) * blockBytes, Math.Min(fromLayout.RowPitch, toLayout.RowPitch));
                uint rows = Math.Max(1, (height + blockHeight - 1) / blockHeight);
                for (uint z = 0; z < Math.Max(1, depth); z++)
                {
                    for (uint y = 0; y < rows; y++)
                    {
                        var fromOffset = fromLayout.Offset + ((sourceZ + z) * fromLayout.SlicePitch) + (((sourceY / blockHeight) + y) * fromLayout.RowPitch) + ((sourceX / blockWidth) * blockBytes);
                        var toOffset = toLayout.Offset + ((destinationZ + z) * toLayout.SlicePitch) + (((destinationY / blockHeight) + y) * toLayout.RowPitch) + ((destinationX / blockWidth) * blockBytes);
                        if (fromOffset + rowBytes <= fromLayout.Offset + fromLayout.Size && toOffset + rowBytes <= toLayout.Offset + toLayout.Size)
                        {
                            Unsafe.CopyBlockUnaligned((byte*)to.Data + toOffset, (byte*)from.Data + fromOffset, rowBytes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only recorded, so the lower mip levels stay as they were, unlike Evergine's DirectX 11
        /// command buffer, which has Direct3D 11 generate the mips.
        /// </summary>
        public override void GenerateMipmaps(Texture texture) => this.Record(nameof(this.GenerateMipmaps), texture);

        public override void ResourceBarrierUnorderedAccessView(GraphicsResource resource) => this.Record(nameof(this.ResourceBarrierUnorderedAccessView), resource);

        public override void Barrier(Span<Buffer.Barrier> bufferBarriers, Span<Texture.Barrier> textureBarriers) => this.Record(nameof(this.Barrier), bufferBarriers.Length, textureBarriers.Length);

        public override void WriteTimestamp(QueryHeap heap, uint index)
        {
            this.Record(nameof(this.WriteTimestamp), heap, index);
            (heap as DX11QueryHeap)?.WriteTimestamp(index);
        }

        public override void Dispose()
        {
        }
    }
}
