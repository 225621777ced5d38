/*
 * Declares the abstract command recorder a graphics backend implements, plus concrete helpers that
 * reduce to its abstract calls: an int-offset vertex-buffer overload, a one-dimensional dispatch
 * that rounds the group count up, typed buffer updates that pin managed data and pass a pointer
 * and byte size, and a whole-texture copy that walks every layer and mip. The helpers keep no
 * state of their own; each result comes from the backend method it calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Records graphics and compute commands. A backend implements the recording; the typed
    /// update helpers pin the data and forward to the pointer overload.
    /// </summary>
    public abstract class CommandBuffer : IDisposable
    {
        public abstract void Begin();

        public abstract void End();

        /// <summary>
        /// Hands the recorded commands to the queue that created the buffer.
        /// </summary>
        public abstract void Commit();

        public abstract void BeginDebugMarker(string label);

        public abstract void EndDebugMarker();

        public abstract void BeginRenderPass(ref RenderPassDescription description);

        public abstract void EndRenderPass();

        public abstract void SetGraphicsPipelineState(GraphicsPipelineState pipelineState);

        public abstract void SetComputePipelineState(ComputePipelineState pipelineState);

        public abstract void SetResourceSet(ResourceSet resourceSet, uint index = 0, uint[] constantBufferOffsets = null);

        public abstract void SetVertexBuffers(Buffer[] buffers, uint[] offsets = null);

        public void SetVertexBuffers(Buffer[] buffers, int[] offsets)
        {
            // Unsafe.As reinterprets the int array as uint[] with no copy or check, so each offset
            // keeps its bits: 16 stays 16, while -1 would be read as 4294967295.
            this.SetVertexBuffers(buffers, Unsafe.As<uint[]>(offsets));
        }

        public abstract void SetIndexBuffer(Buffer buffer, IndexFormat format = IndexFormat.UInt16, uint offset = 0);

        public abstract void SetViewports(Viewport[] viewports);

        public abstract void SetScissorRectangles(Rectangle[] rectangles);

        public abstract void Draw(uint vertexCount, uint startVertexLocation = 0);

        public abstract void DrawInstanced(uint vertexCountPerInstance, uint instanceCount, uint startVertexLocation = 0, uint startInstanceLocation = 0);

        public abstract void DrawIndexed(uint indexCount, uint startIndexLocation = 0, uint baseVertexLocation = 0);

        public abstract void DrawIndexedInstanced(uint indexCountPerInstance, uint instanceCount, uint startIndexLocation = 0, uint baseVertexLocation = 0, uint startInstanceLocation = 0);

        public abstract void Dispatch(uint threadGroupCountX, uint threadGroupCountY, uint threadGroupCountZ);

        /// <summary>
        /// Dispatches enough groups of <paramref name="threadGroupSizeX"/> threads to cover
        /// <paramref name="threadCountX"/> threads.
        /// </summary>
        public void Dispatch1D(uint threadCountX, uint threadGroupSizeX = 64)
        {
            // Ceiling division: 100 threads in groups of 64 gives (100 + 63) / 64 = 2 groups, 128
            // threads gives exactly 2, and 0 threads gives 0 groups; a group size of 0 makes the
            // division throw.
            this.Dispatch((threadCountX + threadGroupSizeX - 1) / threadGroupSizeX, 1, 1);
        }

        /// <summary>
        /// Copies <paramref name="sourceSizeInBytes"/> bytes from memory into the buffer at the given offset.
        /// </summary>
        public abstract void UpdateBufferData(Buffer buffer, IntPtr source, uint sourceSizeInBytes, uint destinationOffsetInBytes = 0);

        public unsafe void UpdateBufferData<T>(Buffer buffer, ref T data, uint destinationOffsetInBytes = 0)
            where T : unmanaged
        {
            // Pinning keeps the value from moving while the backend reads through the pointer; the
            // byte count is sizeof(T), for example 64 for a struct of sixteen floats.
            fixed (T* p = &data)
            {
                this.UpdateBufferData(buffer, (IntPtr)p, (uint)sizeof(T), destinationOffsetInBytes);
            }
        }

        /// <summary>
        /// Copies the first <paramref name="count"/> elements of the array (all when zero).
        /// </summary>
        public unsafe void UpdateBufferData<T>(Buffer buffer, T[] data, uint count = 0, uint destinationOffsetInBytes = 0)
            where T : unmanaged
        {
            // A count of 0 means the whole array: ten 16-byte elements with count 0 send 160
            // bytes, and with count 3 they send 48.
            uint elements = count == 0 ? (uint)data.Length : count;
            // For an empty array, fixed yields a null pointer and the size computes to zero.
            fixed (T* p = data)
            {
                this.UpdateBufferData(buffer, (IntPtr)p, elements * (uint)sizeof(T), destinationOffsetInBytes);
            }
        }

        public abstract void CopyBufferDataTo(Buffer origin, Buffer destination, uint sizeInBytes, uint sourceOffset = 0, uint destinationOffset = 0);

        /// <summary>
        /// Copies a whole texture into another of the same size and format.
        /// </summary>
        public void CopyTextureDataTo(Texture source, Texture destination)
        {
            ref var description = ref source.Description;
            // Layers are array slices times faces, so a single cube map walks 6 layers; each layer
            // copies every mip separately with a layer count of 1.
            for (uint layer = 0; layer < description.ArraySize * description.Faces; layer++)
            {
                for (uint mip = 0; mip < description.MipLevels; mip++)
                {
                    // Mip extents halve per level with a floor of 1: a 256x128 source at mip 8
                    // copies 1x1, because 128 >> 8 is 0 and is raised to 1. Only the source
                    // description is read, so the destination must have at least the same layers,
                    // mips and sizes.
                    this.CopyTextureDataTo(
                        source, 0, 0, 0, mip, layer,
                        destination, 0, 0, 0, mip, layer,
                        Math.Max(1, description.Width >> (int)mip),
                        Math.Max(1, description.Height >> (int)mip),
                        Math.Max(1, description.Depth >> (int)mip),
                        1);
                }
            }
        }

        public abstract void CopyTextureDataTo(
            Texture source, uint sourceX, uint sourceY, uint sourceZ, uint sourceMipLevel, uint sourceBaseArray,
            Texture destination, uint destinationX, uint destinationY, uint destinationZ, uint destinationMipLevel, uint destinationBasedArray,
            uint width, uint height, uint depth, uint layerCount);

        public abstract void GenerateMipmaps(Texture texture);

        public abstract void ResourceBarrierUnorderedAccessView(GraphicsResource resource);

        public abstract void Barrier(Span<Buffer.Barrier> bufferBarriers, Span<Texture.Barrier> textureBarriers);

        public abstract void WriteTimestamp(QueryHeap heap, uint index);

        public abstract void Dispose();
    }
}
