/*
 * Keeps a host-memory mirror of a shader constant buffer and uploads it to a GPU buffer on demand.
 * Writers change the mirror through SetBufferData, SetDefaultParameters or Update, and each of
 * these sets Dirty. Prepare then creates the GPU buffer if needed and copies the whole mirror to
 * it through a command buffer. With per-view or per-draw-call policies, Update can append
 * successive blocks into one growing mirror. Outgrown host blocks and GPU buffers are parked in a
 * list and released only on the next Reset, which Update triggers whenever the frame ID changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Mathematics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Graphics
{
    public class ConstantBuffer : IDisposable
    {
        /// <summary>
        /// The GPU buffer receiving the mirror; for an owning instance it is null after a capacity
        /// growth until the next Prepare recreates it.
        /// </summary>
        public Buffer Buffer => this.buffer;

        /// <summary>
        /// When set, Update copies this buffer's contents into its own block before writing engine
        /// fields, so it can inherit values set elsewhere.
        /// </summary>
        public ConstantBuffer ProxyCBuffer => this.proxyCBuffer;

        /// <summary>
        /// Raised with the new GPU buffer each time RefreshBuffer creates one, so holders of the
        /// old buffer can rebind.
        /// </summary>
        public event EventHandler<Buffer> BufferRefreshed;

        /// <summary>
        /// Initial host size in bytes for buffers that allow dynamic offsets; other buffers start
        /// at exactly their layout size.
        /// </summary>
        private const uint DefaultCapacity = 1024;

        private bool disposed;

        private Buffer buffer;
        private ConstantBuffer proxyCBuffer;

        /// <summary>
        /// Start of the host mirror, Capacity bytes long; IntPtr.Zero until the first
        /// EnsureBufferCapacity.
        /// </summary>
        public IntPtr Data;

        /// <summary>
        /// Same address as Data held as a long, so byte offsets can be added directly before
        /// casting to a pointer.
        /// </summary>
        internal long PtrData;

        /// <summary>
        /// Byte offset inside Data of the block written by the latest Update; only appending moves
        /// it away from zero.
        /// </summary>
        public uint StartOffset;

        /// <summary>
        /// Bytes in use from the start of Data; after an append it is StartOffset plus the layout
        /// size.
        /// </summary>
        public uint Size;

        /// <summary>
        /// Bytes allocated at Data; it only grows, and Prepare uploads all of it.
        /// </summary>
        public uint Capacity;

        public readonly ConstantBufferInfo CBufferInfo;

        private readonly GraphicsContext graphicsContext;

        /// <summary>
        /// Counter bumped by every SetBufferData; a proxy user compares against it to decide
        /// whether its copy is stale.
        /// </summary>
        private int updateGeneration;

        /// <summary>
        /// Retired host blocks and GPU buffers kept alive until Reset, so a replaced allocation is
        /// not released in the middle of a frame.
        /// </summary>
        private List<BufferInfo> BuffersToDelete = [];

        /// <summary>
        /// True only when a GraphicsContext was given, meaning this instance creates and disposes
        /// its own GPU buffer.
        /// </summary>
        private bool IsBufferOwner => this.graphicsContext != null;

        /// <summary>
        /// Wraps a GPU buffer supplied by the caller; with no graphics context, RefreshBuffer never
        /// replaces it and Dispose never disposes it.
        /// </summary>
        public ConstantBuffer(Buffer buffer, ConstantBufferInfo cbufferInfo)
            : this(cbufferInfo, true)
        {
            this.buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
            this.graphicsContext = null;
        }

        /// <summary>
        /// Owning form: the base constructor has already sized the host memory, so RefreshBuffer
        /// creates a GPU buffer of that Capacity right away.
        /// </summary>
        public ConstantBuffer(GraphicsContext graphicsContext, ConstantBufferInfo cbufferInfo, bool setDefaultValues = true)
            : this(cbufferInfo, setDefaultValues)
        {
            this.graphicsContext = graphicsContext ?? throw new ArgumentNullException(nameof(graphicsContext));
            this.RefreshBuffer();
        }

        /// <summary>
        /// Defaults are skipped because Update copies this block's starting contents from the
        /// proxy.
        /// </summary>
        public ConstantBuffer(GraphicsContext graphicsContext, ConstantBuffer proxyCBuffer)
            : this(graphicsContext, proxyCBuffer.CBufferInfo, false)
        {
            this.proxyCBuffer = proxyCBuffer ?? throw new ArgumentNullException(nameof(proxyCBuffer));
        }

        /// <summary>
        /// Base constructor shared by the others; it runs before graphicsContext is assigned, so
        /// the first EnsureBufferCapacity never queues a GPU buffer for deletion.
        /// </summary>
        public ConstantBuffer(ConstantBufferInfo cbufferInfo, bool setDefaultValues = true)
        {
            this.CBufferInfo = cbufferInfo ?? throw new ArgumentNullException(nameof(cbufferInfo));

            if (cbufferInfo.Slot < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(cbufferInfo.Slot));
            }

            this.UpdatePolicy = cbufferInfo.UpdatePolicy;

            // Dynamic offsets are allowed only for per-draw-call and per-view policies, the two
            // cases where Update may append blocks.
            this.AllowDynamicOffset = this.UpdatePolicy == UpdatePolicy.PerDrawCall;
            this.AllowDynamicOffset |= this.UpdatePolicy == UpdatePolicy.PerView;

            // For example, a 64-byte per-frame layout gets 64 host bytes, while a per-view one
            // gets 1024, leaving room for several appended blocks.
            uint defaultCapacity = this.AllowDynamicOffset ? DefaultCapacity : cbufferInfo.Size;
            this.EnsureBufferCapacity(defaultCapacity);

            this.Size = cbufferInfo.Size;

            if (setDefaultValues)
            {
                this.SetDefaultParameters();
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="ConstantBuffer" /> class.
        /// </summary>
        ~ConstantBuffer()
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
        /// Writes each parameter's declared default at its layout offset from the start of Data;
        /// only int, float, bool, the three vectors and Matrix4x4 are handled, and parameters with
        /// other types or no default are left as they are.
        /// </summary>
        public void SetDefaultParameters()
        {
            foreach (ParameterInfo parameter in this.CBufferInfo.Parameters)
            {
                if (parameter.DefaultValue != null)
                {
                    if (parameter.Type == typeof(int))
                    {
                        this.SetBufferData((int)parameter.DefaultValue, parameter.Offset);
                    }
                    else if (parameter.Type == typeof(float))
                    {
                        this.SetBufferData((float)parameter.DefaultValue, parameter.Offset);
                    }
                    else if (parameter.Type == typeof(bool))
                    {
                        this.SetBufferData((bool)parameter.DefaultValue, parameter.Offset);
                    }
                    else if (parameter.Type == typeof(Vector2))
                    {
                        this.SetBufferData((Vector2)parameter.DefaultValue, parameter.Offset);
                    }
                    else if (parameter.Type == typeof(Vector3))
                    {
                        this.SetBufferData((Vector3)parameter.DefaultValue, parameter.Offset);
                    }
                    else if (parameter.Type == typeof(Vector4))
                    {
                        this.SetBufferData((Vector4)parameter.DefaultValue, parameter.Offset);
                    }
                    else if (parameter.Type == typeof(Matrix4x4))
                    {
                        this.SetBufferData((Matrix4x4)parameter.DefaultValue, parameter.Offset);
                    }
                }
            }

            this.Dirty = true;
        }

        /// <summary>
        /// Writes the raw bytes of instance at Data plus offset; the offset is measured from the
        /// start of the mirror, not from StartOffset, and the write must fit within Capacity.
        /// </summary>
        public unsafe void SetBufferData<T>(T instance, int offset = 0)
        {
            Unsafe.Write((void*)(this.PtrData + offset), instance);
            this.Dirty = true;
            this.updateGeneration++;
        }

        /// <summary>
        /// Copies byteCount raw bytes from data into the mirror at the given offset, with the same
        /// offset rules as the generic overload.
        /// </summary>
        public unsafe void SetBufferData(void* data, uint byteCount, int offset = 0)
        {
            Unsafe.CopyBlock((void*)(this.PtrData + offset), data, byteCount);
            this.Dirty = true;
            this.updateGeneration++;
        }

        /// <summary>
        /// Reads a T straight from the mirror at the given offset, with no flags or counters
        /// touched.
        /// </summary>
        public unsafe T GetBufferData<T>(int offset = 0)
        {
            return Unsafe.Read<T>((void*)(this.PtrData + offset));
        }

        /// <summary>
        /// Frame, draw context and view that the last completed Update was written for; the
        /// PerFrame and PerView policies compare against them.
        /// </summary>
        long currentFrameID;
        int currentDrawContextID;
        int currentDrawContextViewIndex;

        /// <summary>
        /// Fixed at construction from the update policy; it decides whether host growth is rounded
        /// up to a power of two.
        /// </summary>
        public readonly bool AllowDynamicOffset;

        /// <summary>
        /// Set by every write and cleared by Prepare after upload.
        /// </summary>
        public bool Dirty;

        public UpdatePolicy UpdatePolicy;

        /// <summary>
        /// Where the next appended block will begin; Reset puts it back to zero.
        /// </summary>
        private uint nextStartOffset;

        /// <summary>
        /// Writes engine-provided fields into the current block when the policy says the values may
        /// have changed. append asks for a fresh block after the previous one instead of
        /// overwriting offset 0, and align rounds the following block's start with AlignUp.
        /// </summary>
        public unsafe void Update(CBufferEngineData cBufferEngineData, IEngineShaderParameters engineShaderParameters, bool append = false, bool align = true)
        {
            // With no engine fields there is nothing to write, so even the frame reset is skipped.
            if (cBufferEngineData.FieldsData.Count <= 0)
            {
                return;
            }

            // A frame change resets the offsets and releases every allocation retired during the
            // previous frame, so appended blocks start again at zero each frame.
            var newFrameID = this.currentFrameID != engineShaderParameters.FrameID;
            if (newFrameID)
            {
                // Reset dynamic offset buffer between frames
                this.Reset();
            }

            bool mustUpdate = false;

            // Decides mustUpdate; a policy not listed here leaves it false, so Update writes
            // nothing.
            switch (this.UpdatePolicy)
            {
                // Per-frame data is written once per frame and always at offset 0.
                case UpdatePolicy.PerFrame:
                    {
                        mustUpdate = newFrameID;
                        append = false; // Until support shared constantbuffers
                        break;
                    }

                // Rewritten when the draw context, the view index or the frame changes; appending
                // is kept only when this instance owns its GPU buffer.
                case UpdatePolicy.PerView:
                    {
                        mustUpdate = (this.currentDrawContextID != engineShaderParameters.DrawContextID)
                                   | newFrameID
                                   | (this.currentDrawContextViewIndex != engineShaderParameters.DrawContextViewIndex);

                        append &= this.IsBufferOwner; // Until support shared constantbuffers
                        break;
                    }

                // Rewritten on every call, appending only when this instance owns its GPU buffer.
                case UpdatePolicy.PerDrawCall:
                    {
                        mustUpdate = true;
                        append &= this.IsBufferOwner; // Until support shared constantbuffers
                        break;
                    }
            }

            if (mustUpdate)
            {
                if (append)
                {
                    // For example, with an 80-byte layout the first block spans 0 to 80, then the
                    // next block starts at 80 rounded up by AlignUp, and Size grows to that start
                    // plus 80.
                    this.StartOffset = this.nextStartOffset;

                    uint constantBufferSize = this.StartOffset + this.CBufferInfo.Size;
                    // Growth may retire the current GPU buffer, so the next Prepare creates a
                    // larger one and raises BufferRefreshed.
                    this.EnsureBufferCapacity(constantBufferSize);
                    this.Size = constantBufferSize;

                    // Advance next start offset
                    this.nextStartOffset = this.Size;

                    if (align)
                    {
                        // Align offset to next alignment point
                        this.nextStartOffset = this.nextStartOffset.AlignUp();
                    }
                }
                else
                {
                    // Without appending, the block stays at StartOffset, which is zero unless an
                    // earlier append this frame moved it.
                    this.Size = this.CBufferInfo.Size;
                }

                // All engine field writes for this call go into the block beginning at
                // StartOffset.
                var ptrData = this.PtrData + this.StartOffset;
                // The proxy's first CBufferInfo.Size bytes are copied when a new block is appended
                // or when its generation differs. Engine fields are then written over that copy.
                if (this.proxyCBuffer != null && (append || this.updateGeneration != this.proxyCBuffer.updateGeneration))
                {
                    // Taking the proxy's generation means later calls skip the copy until the
                    // proxy is written again or a new block is appended.
                    this.updateGeneration = this.proxyCBuffer.updateGeneration;
                    Unsafe.CopyBlock((void*)ptrData, (void*)this.proxyCBuffer.Data, this.CBufferInfo.Size);
                }

                var fieldsData = cBufferEngineData.FieldsData;
                // Each field writer receives the block pointer and the shader parameters and
                // writes its own value into the block.
                for (int i = 0; i < fieldsData.Count; i++)
                {
                    fieldsData.Items[i].SetField(this, ptrData, engineShaderParameters);
                }

                // Stored only after a write, so the PerView and PerFrame checks compare against
                // the last data actually written.
                this.currentDrawContextViewIndex = engineShaderParameters.DrawContextViewIndex;
                this.currentDrawContextID = engineShaderParameters.DrawContextID;
                this.currentFrameID = engineShaderParameters.FrameID;
                this.Dirty = true;
            }
        }

        /// <summary>
        /// Call before the buffer is used for drawing; the GPU buffer is touched only when
        /// something changed since the last upload.
        /// </summary>
        public void Prepare(CommandBuffer commandBuffer)
        {
            if (this.Dirty)
            {
                this.RefreshBuffer();
                // Uploads the full Capacity rather than Size, so every appended block reaches the
                // GPU in a single copy.
                commandBuffer.UpdateBufferData(this.Buffer, this.Data, this.Capacity);

                this.Dirty = false;
            }
        }

        /// <summary>
        /// Releases each parked allocation and rewinds appending to offset 0; data still in the
        /// mirror is kept, only the offsets and Size change.
        /// </summary>
        public void Reset()
        {
            this.StartOffset = 0;
            this.nextStartOffset = 0;
            this.Size = 0;

            foreach (var bufferInfo in this.BuffersToDelete)
            {
                bufferInfo.Delete();
            }

            this.BuffersToDelete.Clear();
        }

        /// <summary>
        /// Creates a GPU buffer only when this instance owns one and none exists; the buffer is
        /// dynamic with CPU write access and is sized to the current Capacity.
        /// </summary>
        private void RefreshBuffer()
        {
            if (this.buffer == null && this.IsBufferOwner)
            {
                var bufferDescription = new BufferDescription(
                    this.Capacity,
                    BufferFlags.ConstantBuffer,
                    ResourceUsage.Dynamic,
                    ResourceCpuAccess.Write,
                    0);

                this.buffer = this.graphicsContext.Factory.CreateBuffer(
                    bufferDescription,
                    this.CBufferInfo.Name);

                this.BufferRefreshed?.Invoke(this, this.buffer);
            }
        }

        /// <summary>
        /// Grows the host mirror to at least newCapacity bytes and never shrinks it. The old block,
        /// plus the old GPU buffer when owned, goes into BuffersToDelete instead of being released
        /// at once.
        /// </summary>
        public unsafe void EnsureBufferCapacity(uint newCapacity)
        {
            if (this.Capacity >= newCapacity)
            {
                return;
            }

            // Store buffers to remove when all command buffer folllowing this state are processed
            var buffersToDelete = new BufferInfo
            {
                BufferData = this.Data
            };
            // Clearing the field makes the next RefreshBuffer build a GPU buffer that matches the
            // new capacity.
            if (this.IsBufferOwner)
            {
                buffersToDelete.Buffer = this.buffer;
                this.buffer = null; // Force buffer creation
            }

            // For example, a request for 1100 bytes on a dynamic buffer becomes 2048, so repeated
            // appends trigger fewer reallocations.
            if (this.AllowDynamicOffset)
            {
                // Reserve buffer capacity with powers of 2 to reduce reallocations
                newCapacity = (uint)MathHelper.NextPowerOfTwo((int)newCapacity);
            }

            // Allocate new buffer and copy data
            var newBuffer = Marshal.AllocHGlobal((int)newCapacity);
            // Existing contents are carried over and only the new tail is zeroed; a first
            // allocation is zeroed entirely.
            if (this.Data != IntPtr.Zero)
            {
                Unsafe.InitBlock((void*)(newBuffer.ToInt64() + this.Capacity), 0, newCapacity - this.Capacity);
                Unsafe.CopyBlock(newBuffer.ToPointer(), this.Data.ToPointer(), this.Capacity);
                buffersToDelete.BufferData = this.Data;
            }
            else
            {
                Unsafe.InitBlock(newBuffer.ToPointer(), 0, newCapacity);
            }

            // Queued even on the first allocation, when it holds a zero pointer and no buffer,
            // which Delete ignores.
            this.BuffersToDelete.Add(buffersToDelete);

            this.Capacity = newCapacity;
            this.Data = newBuffer;
            this.PtrData = this.Data.ToInt64();
            // The whole mirror moved, so it must be uploaded again.
            this.Dirty = true;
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

            // Releases the current mirror, then Reset frees everything still parked, and the GPU
            // buffer is disposed only when this instance created it.
            if (disposing)
            {
                Marshal.FreeHGlobal(this.Data);
                this.Reset();

                if (this.IsBufferOwner)
                {
                    this.buffer?.Dispose();
                }
            }

            this.disposed = true;
        }

        /// <summary>
        /// Pairs a retired GPU buffer with a retired host block so both can be released together;
        /// either part may be empty.
        /// </summary>
        private struct BufferInfo
        {
            public Buffer Buffer;
            public IntPtr BufferData;

            public void Delete()
            {
                this.Buffer?.Dispose();
                if (this.BufferData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.BufferData);
                }
            }
        }
    }
}
