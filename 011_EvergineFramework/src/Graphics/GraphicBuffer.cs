/*
 * Wraps a region of a GPU buffer, given by Offset and Size, and exposes a CPU copy through Data.
 * The copy is read back lazily: the first access, and any access after the buffer's UpdateCounter
 * has changed, runs a blocking readback through a staging buffer. A data pointer passed to the
 * constructor is used as is until a readback replaces it with owned memory.
 */
using Evergine.Common.Graphics;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Framework.Services;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Graphics
{
    public abstract class GraphicBuffer : IDisposable
    {
        private bool disposed;

        public readonly Buffer Buffer;
        public readonly int Offset;
        public readonly int Size;

        /// <summary>
        /// A supplied pointer covers the whole buffer, so Offset is added to it; an owned copy
        /// already begins at Offset.
        /// </summary>
        public IntPtr Data
        {
            get
            {
                if (this.data == System.IntPtr.Zero || this.dataCounter != this.Buffer.UpdateCounter)
                {
                    this.RefreshData();
                }

                return this.ownData ? this.data : this.data + this.Offset;
            }
        }

        private IntPtr data = System.IntPtr.Zero;
        private bool ownData;

        /// <summary>
        /// UpdateCounter value seen at the last readback; it starts at 0, so a supplied pointer is
        /// kept only while the buffer's counter is still 0.
        /// </summary>
        private long dataCounter;

        public GraphicBuffer(Buffer buffer, int offset = 0, int size = 0, nint data = 0)
        {
            this.Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            this.Offset = offset;
            // Zero or a negative size means the whole buffer, so size 0 on a 4096-byte buffer
            // gives 4096.
            this.Size = (int)(size > 0 ? (uint)size : this.Buffer.Description.SizeInBytes);
            this.data = data;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="GraphicBuffer"/> class.
        /// </summary>
        ~GraphicBuffer()
        {
            this.Dispose(false);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.FreeData();
            }

            this.disposed = true;
        }

        /// <summary>
        /// Synchronous readback: it submits a copy of Size bytes from Offset into a temporary
        /// staging buffer, waits for the graphics queue to go idle, then maps the staging buffer
        /// and copies it into newly allocated memory. The wait stalls the CPU until all queued GPU
        /// work has finished.
        /// </summary>
        private unsafe void RefreshData()
        {
            this.FreeData();
            this.data = Marshal.AllocHGlobal(this.Size);
            this.ownData = true;

            var gd = this.Buffer.Context;

            var requestBufferDescription = new BufferDescription((uint)this.Size, BufferFlags.None, ResourceUsage.Staging, ResourceCpuAccess.Write | ResourceCpuAccess.Read, 0);

            using (var buffer = gd.Factory.CreateBuffer(ref requestBufferDescription))
            {
                var graphicsCommandQueue = Application.Current.Container.Resolve<GraphicsPresenter>().GraphicsCommandQueue;
                var commandBuffer = graphicsCommandQueue.CommandBuffer();

                commandBuffer.Begin();
                commandBuffer.CopyBufferDataTo(this.Buffer, buffer, (uint)this.Size, (uint)this.Offset);
                commandBuffer.End();
                commandBuffer.Commit();
                graphicsCommandQueue.Submit();

                // Wait until buffer copy
                graphicsCommandQueue.WaitIdle();

                // Copy data
                var memoryRes = gd.MapMemory(buffer, MapMode.Read);
                Unsafe.CopyBlock(this.data.ToPointer(), memoryRes.Data.ToPointer(), (uint)this.Size);

                // Unmap buffer from CPU visibility.
                gd.UnmapMemory(buffer);
            }

            // Recording the counter lets later Data reads skip the readback until the buffer
            // changes again.
            this.dataCounter = this.Buffer.UpdateCounter;
        }

        /// <summary>
        /// Frees memory only when this instance allocated it; the pointer is cleared either way, so
        /// the next Data access reads back again.
        /// </summary>
        private void FreeData()
        {
            if (this.ownData && this.data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this.data);
            }

            this.data = System.IntPtr.Zero;
        }
    }
}
