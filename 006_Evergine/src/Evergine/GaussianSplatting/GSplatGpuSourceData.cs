/*
 * Packs each splat's position, color and two groups of 16-bit values into one structured GPU
 * buffer, and optionally fills a second structured buffer with four spherical-harmonics vectors
 * per splat. The constructor creates each buffer at its full size first, then fills it chunk by
 * chunk: a pooled array is filled from the source arrays and uploaded at a growing byte offset.
 * The SH buffer exists only when all four SH arrays are supplied. Destroy disposes both buffers,
 * and IsSupported reports whether this compute-based path can run on the current graphics context.
 */
using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using EvergineBuffer = Evergine.Common.Graphics.Buffer;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting
{
    internal sealed class GSplatGpuSourceData : DisposableObject
    {
        // Maximum number of splats uploaded per chunk, to keep the pooled upload arrays small.
        private const int UploadChunkSplats = 65536;

        /// <summary>
        /// Read by CreateStructuredBuffer and both upload methods, so it must be assigned before
        /// any of them run.
        /// </summary>
        private readonly GraphicsContext graphicsContext;

        private EvergineBuffer splatDataBuffer = null;
        /// <summary>
        /// Stays null when any SH array is missing, so readers of SplatSHDataBuffer must handle
        /// null.
        /// </summary>
        private EvergineBuffer splatSHDataBuffer = null;

        public EvergineBuffer SplatDataBuffer => this.splatDataBuffer;
        public EvergineBuffer SplatSHDataBuffer => this.splatSHDataBuffer;

        public GSplatGpuSourceData(
            GraphicsContext graphicsContext,
            int splatCount,
            GSplatHelpers.ColorHalf[] colorData,
            GSplatHelpers.TransformA[] transformAData,
            GSplatHelpers.TransformB[] transformBData,
            UInt4[] sh1To3Data = null,
            UInt4[] sh4To7Data = null,
            UInt4[] sh8To11Data = null,
            UInt4[] sh12To15Data = null)
        {
            // Assigned first because the buffer creation and upload calls below read it.
            this.graphicsContext = graphicsContext;

            // Create and upload Splat uniforms buffer.
            this.splatDataBuffer = this.CreateStructuredBuffer<GSplatGpuSplatSource>(
                splatCount,
                Unsafe.SizeOf<GSplatGpuSplatSource>(),
                "GSplatGpuSplatSource");

            // Reads indices 0 to splatCount-1 of the color and both transform arrays, so each must
            // hold at least splatCount entries or an IndexOutOfRangeException is thrown.
            this.UploadSplatData(splatCount, colorData, transformAData, transformBData);

            // Create and upload Spherical Harmonics data, when SH bands are present.
            if (sh1To3Data != null && sh4To7Data != null && sh8To11Data != null && sh12To15Data != null)
            {
                // If only some of the four SH arrays are present, no SH buffer is created at all.
                this.splatSHDataBuffer = this.CreateStructuredBuffer<GSplatGpuSHSource>(
                    splatCount,
                    Unsafe.SizeOf<GSplatGpuSHSource>(),
                    "GSplatGpuSHSource");

                this.UploadSHData(splatCount, sh1To3Data, sh4To7Data, sh8To11Data, sh12To15Data);
            }
        }

        /// <summary>
        /// True only when compute shaders are available and the backend is DirectX11 or WebGPU.
        /// GSplatRenderer uses the same test to pick its GPU sorter.
        /// </summary>
        public static bool IsSupported(
            GraphicsContext graphicsContext) =>
            graphicsContext.Capabilities.IsComputeShaderSupported &&
            graphicsContext.BackendType is GraphicsBackend.DirectX11 or GraphicsBackend.WebGPU;

        protected override void Destroy()
        {
            // The SH buffer may never have been created, hence the null-conditional call.
            this.splatSHDataBuffer?.Dispose();
            this.splatDataBuffer?.Dispose();

            // Clearing the fields makes both public accessors return null after destruction.
            this.splatSHDataBuffer = null;
            this.splatDataBuffer = null;
        }

        /// <summary>
        /// x fills the low 16 bits and y the high 16 bits, e.g. x=0x3C00, y=0x4000 gives
        /// 0x40003C00.
        /// </summary>
        private static uint PackHalf2(ushort x, ushort y) => (uint)x | ((uint)y << 16);

        private void UploadSplatData(
            int splatCount,
            GSplatHelpers.ColorHalf[] colorData,
            GSplatHelpers.TransformA[] transformAData,
            GSplatHelpers.TransformB[] transformBData)
        {
            // For example, 150000 splats upload in chunks of 65536, 65536 and 18928. With zero
            // splats the loop never runs and nothing is uploaded.
            int chunkSplatCount = Math.Min(splatCount, UploadChunkSplats);
            // The pool may return a larger array holding earlier data, so only the first count
            // entries are written and uploaded.
            GSplatGpuSplatSource[] pooledSplats = ArrayPool<GSplatGpuSplatSource>.Shared.Rent(chunkSplatCount);
            int stride = Unsafe.SizeOf<GSplatGpuSplatSource>();

            try
            {
                for (int offset = 0; offset < splatCount; offset += chunkSplatCount)
                {
                    int count = Math.Min(chunkSplatCount, splatCount - offset);
                    for (int i = 0; i < count; ++i)
                    {
                        int splatIndex = offset + i;
                        // The pooled entry is written in place through the ref rather than built
                        // and copied.
                        ref GSplatGpuSplatSource splat = ref pooledSplats[i];
                        ref GSplatHelpers.TransformA transformA = ref transformAData[splatIndex];
                        ref GSplatHelpers.TransformB transformB = ref transformBData[splatIndex];
                        ref GSplatHelpers.ColorHalf color = ref colorData[splatIndex];

                        // SingleToUInt32Bits keeps the float's raw bit pattern, not a converted
                        // integer value. The fourth lane carries TransformA's two 16-bit values.
                        splat.TransformA = new UInt4(
                            BitConverter.SingleToUInt32Bits(transformA.P.X),
                            BitConverter.SingleToUInt32Bits(transformA.P.Y),
                            BitConverter.SingleToUInt32Bits(transformA.P.Z),
                            PackHalf2(transformA.A, transformA.B));

                        // Four lanes of packed pairs: color R/G, color B/A, TransformB X/Y and
                        // TransformB Z/W.
                        splat.Attributes = new UInt4(
                            PackHalf2(color.R, color.G),
                            PackHalf2(color.B, color.A),
                            PackHalf2(transformB.X, transformB.Y),
                            PackHalf2(transformB.Z, transformB.W));
                    }

                    // The byte offset is the splat offset times the stride; for example, offset
                    // 65536 with a 32-byte stride starts at byte 2097152. The checked multiply
                    // throws OverflowException instead of wrapping to a wrong offset.
                    this.graphicsContext.UpdateBufferData(
                        this.splatDataBuffer,
                        pooledSplats,
                        (uint)count,
                        checked((uint)offset * (uint)stride));
                }
            }
            finally
            {
                // Runs even when an upload throws, so the rented array always goes back to the
                // pool.
                ArrayPool<GSplatGpuSplatSource>.Shared.Return(pooledSplats);
            }
        }

        private void UploadSHData(
            int splatCount,
            UInt4[] sh1To3Data,
            UInt4[] sh4To7Data,
            UInt4[] sh8To11Data,
            UInt4[] sh12To15Data)
        {
            int chunkSplatCount = Math.Min(splatCount, UploadChunkSplats);
            GSplatGpuSHSource[] pooledSHs = ArrayPool<GSplatGpuSHSource>.Shared.Rent(chunkSplatCount);
            int stride = Unsafe.SizeOf<GSplatGpuSHSource>();

            try
            {
                for (int offset = 0; offset < splatCount; offset += chunkSplatCount)
                {
                    int count = Math.Min(chunkSplatCount, splatCount - offset);
                    for (int i = 0; i < count; ++i)
                    {
                        int splatIndex = offset + i;
                        // The whole struct is replaced, so no stale pooled data survives in the
                        // first count entries.
                        pooledSHs[i] = new GSplatGpuSHSource
                        {
                            SH1To3 = sh1To3Data[splatIndex],
                            SH4To7 = sh4To7Data[splatIndex],
                            SH8To11 = sh8To11Data[splatIndex],
                            SH12To15 = sh12To15Data[splatIndex],
                        };
                    }

                    // Same chunked upload as the splat buffer, using the SH struct's stride to
                    // compute the byte offset.
                    this.graphicsContext.UpdateBufferData(
                        this.splatSHDataBuffer,
                        pooledSHs,
                        (uint)count,
                        checked((uint)offset * (uint)stride));
                }
            }
            finally
            {
                ArrayPool<GSplatGpuSHSource>.Shared.Return(pooledSHs);
            }
        }

        private EvergineBuffer CreateStructuredBuffer<T>(
            int elementCount,
            int stride,
            string debugName)
            where T : struct
        {
            // Total size is elementCount times stride, e.g. 1000 elements of 32 bytes give 32000
            // bytes. The structure stride lets shaders index the buffer per element.
            BufferDescription description = new BufferDescription(
                (uint)(elementCount * stride),
                BufferFlags.ShaderResource | BufferFlags.Structured,
                structureByteStride: stride);

            return this.graphicsContext.Factory.CreateBuffer(ref description, debugName);
        }
    }
}
