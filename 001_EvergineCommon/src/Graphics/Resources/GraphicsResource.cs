using System;
using System.Runtime.InteropServices;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A resource created by a graphics context (buffer, texture, sampler, acceleration structure).
    /// A backend derives from the concrete resource classes.
    /// </summary>
    public abstract class GraphicsResource : IDisposable
    {
        public GraphicsContext Context { get; protected set; }

        public virtual string Name { get; set; }

        public bool Disposed { get; protected set; }

        protected GraphicsResource(GraphicsContext context)
        {
            this.Context = context;
        }

        /// <summary>
        /// Gets the native handle of the resource in the backend.
        /// </summary>
        public abstract IntPtr NativePointer { get; }

        public abstract void Dispose();
    }

    /// <summary>
    /// A mapped region of a resource in CPU memory.
    /// </summary>
    public struct MappedResource
    {
        public readonly GraphicsResource Resource;
        public readonly MapMode Mode;
        public readonly IntPtr Data;
        public readonly uint SizeInBytes;
        public readonly uint SubresourceIndex;
        public readonly uint RowPitch;
        public readonly uint SlicePitch;

        public MappedResource(GraphicsResource resource, MapMode mode, IntPtr data, uint sizeInBytes, uint subresourceIndex = 0, uint rowPitch = 0, uint slicePitch = 0)
        {
            this.Resource = resource;
            this.Mode = mode;
            this.Data = data;
            this.SizeInBytes = sizeInBytes;
            this.SubresourceIndex = subresourceIndex;
            this.RowPitch = rowPitch;
            this.SlicePitch = slicePitch;
        }
    }

    /// <summary>
    /// A block of texel data in memory with its row and slice pitches. A box made from a managed
    /// array pins it until <see cref="Dispose"/>.
    /// </summary>
    public struct DataBox : IDisposable
    {
        public IntPtr DataPointer;
        public uint RowPitch;
        public uint SlicePitch;
        private GCHandle handle;

        public DataBox(IntPtr dataPointer, uint rowPitch, uint slicePitch)
        {
            this.DataPointer = dataPointer;
            this.RowPitch = rowPitch;
            this.SlicePitch = slicePitch;
            this.handle = default;
        }

        public DataBox(Array data, uint rowPitch, uint slicePitch)
        {
            this.handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            this.DataPointer = this.handle.AddrOfPinnedObject();
            this.RowPitch = rowPitch;
            this.SlicePitch = slicePitch;
        }

        /// <summary>
        /// Releases the pin of the array the box was made from (nothing for a pointer box).
        /// </summary>
        public void Dispose()
        {
            if (this.handle.IsAllocated)
            {
                this.handle.Free();
            }
        }

        public bool IsEmpty => this.DataPointer == IntPtr.Zero && this.RowPitch == 0 && this.SlicePitch == 0;
    }
}
