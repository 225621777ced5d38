/*
 * Merges many small triangle-list meshes that share a material and input layout into batches drawn
 * from one shared dynamic GPU buffer. After Reset, EmitBatch runs once per batch: it records a
 * BatchSetting and lays out index and vertex regions by appending byte offsets to BufferOffsets.
 * It also marks elements dirty when their mesh, source data, transform or place in the buffer
 * changed. Collect then grows the buffer if needed and rebuilds dirty elements in parallel into a
 * CPU-side block, transforming positions, normals and tangents into world space and rebasing
 * indices. It finally copies the whole block into the mapped GPU buffer, which BatchRenderUnit
 * draws from.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Enumeration = Evergine.Common.Attributes.Enumeration;
using Evergine.Framework.Graphics.Batchers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Mathematics;
using Evergine.Common;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Resource represent a MeshProcessor
    /// </summary>
    public abstract class BatcherMeshProcessor : MeshProcessor
    {
        /// <summary>
        /// Created once in the constructor so each Collect hands the same delegate to Parallel.For
        /// instead of converting the method group again.
        /// </summary>
        private readonly Action<int> collectForAction;

        private const int DefaultBatchSettingsCapacity = 32;
        /// <summary>
        /// Entries survive Reset and are overwritten slot by slot, so EmitBatch can compare this
        /// frame's values with the previous frame's to decide what needs rebuilding.
        /// </summary>
        internal BatchSetting[] BatchSettings;
        internal int BatchSettingCount;

        private const int DefaultBatchElementsCapacity = 32;
        /// <summary>
        /// Flat list of the elements of all batches; each BatchSetting owns the range starting at
        /// its BatchElementIndex with BatchElementCount entries, and slot contents persist across
        /// frames.
        /// </summary>
        private BatchElement[] batchElements;
        private int batchElementCount;

        private const int DefaultBufferOffsetCapacity = 32;
        /// <summary>
        /// Byte offsets into Buffer, appended per batch: first one index offset per element, then,
        /// for each vertex layout, one offset per element.
        /// </summary>
        internal uint[] BufferOffsets;
        internal int BufferOffsetCount;

        /// <summary>
        /// Scratch arrays indexed by an element's position within the batch currently being
        /// emitted; they are only meaningful during one EmitBatch call.
        /// </summary>
        private RenderMeshInfo[] auxMeshInfoArray;
        private uint[] auxVertexCountByElement;

        /// <summary>
        /// CPU-side image of the whole buffer, written by the parallel build and copied to Buffer
        /// in Collect; elements that are not rebuilt keep their bytes here from earlier frames.
        /// </summary>
        private IntPtr bufferData;
        /// <summary>
        /// One buffer serves as both index and vertex buffer for every batch.
        /// </summary>
        internal Evergine.Common.Graphics.Buffer Buffer;
        internal Evergine.Common.Graphics.Buffer[] Buffers;
        private struct BufferInfo
        {
            public Evergine.Common.Graphics.Buffer Buffer;
            public IntPtr BufferData;

            /// <summary>
            /// Tolerates an entry whose buffer is null and whose pointer is zero, which is what the
            /// first EnsureBufferCapacity call queues.
            /// </summary>
            public void Delete()
            {
                this.Buffer?.Dispose();

                if (this.BufferData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.BufferData);
                }
            }
        }

        /// <summary>
        /// Buffers replaced by EnsureBufferCapacity wait here and are released only at the next
        /// Reset or at Destroy, not at the moment they are replaced.
        /// </summary>
        List<BufferInfo> BuffersToDelete = new List<BufferInfo>();

        /// <summary>
        /// Set when the buffer is reallocated, forcing every element to be rewritten because the
        /// new block holds none of the old data.
        /// </summary>
        private bool bufferDirty;
        private uint bufferCapacity;
        internal uint BufferSize;
        /// <summary>
        /// BufferSize of the previous frame, captured in Reset; if the new frame needs more bytes,
        /// every element is rebuilt.
        /// </summary>
        private uint lastBufferSize;

        /// <summary>
        /// Recomputed for each emitted batch and stored into that batch's BatchSetting.IsDirty.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Extra per-mesh test that subclasses supply; CouldBatch requires both meshes to pass it.
        /// </summary>
        protected abstract bool CheckMeshRequirements(RenderMeshInfo meshInfo);

        public BatcherMeshProcessor()
        {
            this.BatchSettings = new BatchSetting[DefaultBatchSettingsCapacity];
            this.batchElements = new BatchElement[DefaultBatchElementsCapacity];
            this.BufferOffsets = new uint[DefaultBufferOffsetCapacity];
            this.collectForAction = this.CollectForAction;

            // Batching starts disabled on UWP and enabled on other platforms.
            this.IsActivated = !OperatingSystemHelper.IsOSPlatform(PlatformType.UWP);
        }

        public override bool CouldRenderObject(RenderObjectInfo renderObjectInfo)
        {
            // Returns false for any object, so this processor does not claim single objects.
            return false;
        }

        /// <summary>
        /// Two objects batch only when both are meshes drawn as triangle lists, both pass
        /// CheckMeshRequirements, and they share the input layout, the winding and the same
        /// material instance.
        /// </summary>
        public override bool CouldBatch(RenderObjectInfo objectInfo1, RenderObjectInfo objectInfo2)
        {
            // Triangle batch
            if (objectInfo1 is RenderMeshInfo meshInfo1 &&
                objectInfo2 is RenderMeshInfo meshInfo2 &&
                meshInfo1.PrimitiveTopology == PrimitiveTopology.TriangleList &&
                this.CheckMeshRequirements(meshInfo1) &&
                this.CheckMeshRequirements(meshInfo2) &&
                meshInfo1.InputLayoutID == meshInfo2.InputLayoutID &&
                meshInfo1.FlipWinding == meshInfo2.FlipWinding &&
                ReferenceEquals(meshInfo1.Material, meshInfo2.Material) &&
                meshInfo2.PrimitiveTopology == PrimitiveTopology.TriangleList)
            {
                return true;
            }

            return false;
        }

        public override void Reset()
        {
            // Keeps last frame's total size before the counters are cleared, for the growth checks
            // in EmitBatch and BuildBatchSetting.
            this.lastBufferSize = this.BufferSize;
            this.BatchSettingCount = 0;
            this.batchElementCount = 0;
            this.BufferOffsetCount = 0;
            this.BufferSize = 0;
            this.isDirty = false;

            // Buffer pairs replaced during the previous frame are freed here.
            foreach (var bufferInfo in this.BuffersToDelete)
            {
                bufferInfo.Delete();
            }

            this.BuffersToDelete.Clear();
        }

        public override RenderUnit EmitBatch(int startIndex, int batchElementCount, DrawContext drawContext, RenderObjectInfoAccessor renderObjectInfoAccessor)
        {
            // The slot index is taken before the increment, so the first batch of a frame fills
            // slot 0.
            var batchSettingIndex = this.BatchSettingCount++;

            var meshInfo = renderObjectInfoAccessor.Invoke(startIndex) as RenderMeshInfo;

            // Ensures room for one slot beyond the one being filled.
            ArrayHelpers.EnsureCapacityPo2(ref this.BatchSettings, this.BatchSettingCount + 1);
            ArrayHelpers.EnsureCapacityPo2(ref this.batchElements, this.batchElementCount + batchElementCount);

            ArrayHelpers.EnsureCapacityPo2(ref this.auxMeshInfoArray, batchElementCount);
            ArrayHelpers.EnsureCapacityPo2(ref this.auxVertexCountByElement, batchElementCount);

            // Bufferoffsets
            // [index batch0, index batch 1, ...., vertex0, vertex 1, ....., vertex n-1]
            int vertexBufferCount = meshInfo.Mesh.VertexBuffers.Length;
            int bufferOffsetsSize = 1 /*index buffer offset*/ + vertexBufferCount;
            // For example, 3 elements with 2 vertex buffers reserve 3 × 3 = 9 offsets: 3 for
            // indices, then 3 for each vertex buffer.
            int bufferOffsetsPerBatch = bufferOffsetsSize * batchElementCount;
            ArrayHelpers.EnsureCapacityPo2(ref this.BufferOffsets, this.BufferOffsetCount + bufferOffsetsPerBatch);

            ref var batchSetting = ref this.BatchSettings[batchSettingIndex];
            // The batch is dirty when its element count, or its start in the buffer, differs from
            // what this slot held last frame.
            this.isDirty = batchSetting.BatchElementCount != batchElementCount || batchSetting.BufferOffset != this.BufferSize;
            batchSetting.IndexBufferOffsetIndex = this.BufferOffsetCount;
            batchSetting.BufferOffset = this.BufferSize;
            batchSetting.BatchElementIndex = this.batchElementCount;
            batchSetting.BatchElementCount = batchElementCount;
            // The unit for a slot is created once and reused, so its BatchId always equals the
            // slot index.
            batchSetting.BatchRenderUnit = batchSetting.BatchRenderUnit ?? new BatchRenderUnit(batchSettingIndex, this);
            batchSetting.ElementCount = 0;
            batchSetting.ElementOffset = 0;

            bool computeBoundingBox = false;
            for (int i = 0; i < batchElementCount; i++)
            {
                var meshInfoElement = renderObjectInfoAccessor.Invoke(startIndex + i) as RenderMeshInfo;

                // Calculate boundingbox
                if (!computeBoundingBox)
                {
                    // Boxes are merged only while every element so far has one. Once an element
                    // lacks a box, the batch box becomes null and the flag stops further merging.
                    // For example, boxes A, B and then none give null, even if later elements have
                    // boxes.
                    if (meshInfoElement.BoundingBox.HasValue)
                    {
                        if (i == 0 || !batchSetting.BoundingBox.HasValue)
                        {
                            batchSetting.BoundingBox = meshInfoElement.BoundingBox.Value;
                        }
                        else
                        {
                            batchSetting.BoundingBox = BoundingBox.CreateMerged(batchSetting.BoundingBox.Value, meshInfoElement.BoundingBox.Value);
                        }
                    }
                    else
                    {
                        // No available boundingBox!
                        computeBoundingBox = true;
                        batchSetting.BoundingBox = null;
                    }
                }               

                // Vertex offset of this element within the batch, equal to the sum of the vertex
                // counts of earlier elements; it is used later to rebase the element's indices.
                var elementOffset = batchSetting.ElementOffset;
                ref BatchElement batchElement = ref this.batchElements[this.batchElementCount++];
                // The vertex count of the first vertex buffer is applied to all of the element's
                // vertex buffers.
                batchElement.VertexCount = (uint)meshInfoElement.Mesh.VertexBuffers[0].VertexCount;
                batchSetting.ElementOffset += batchElement.VertexCount;
                this.auxVertexCountByElement[i] = batchElement.VertexCount;
                this.auxMeshInfoArray[i] = meshInfoElement;

                int updateCounter = 0;
                var indexBuffer = meshInfoElement.Mesh.IndexBuffer;
                // Source data must be present in CPU memory because each element is copied byte by
                // byte into bufferData.
                if (indexBuffer != null)
                {
                    if (indexBuffer.Data == IntPtr.Zero)
                    {
                        throw new InvalidOperationException("IndexBuffer.Data == IntPtr.Zero");
                    }

                    // Summing the source buffers' update counters gives a value that changes when
                    // any of them is updated, which marks the element dirty below.
                    updateCounter += indexBuffer.Buffer.UpdateCounter;
                }

                // Indices when indexed, vertices otherwise: the count the batch is drawn with.
                batchSetting.ElementCount += meshInfoElement.Mesh.ElementCount;

                for (int j = 0; j < meshInfoElement.Mesh.VertexBuffers.Length; j++)
                {
                    VertexBuffer vertexBuffer = meshInfoElement.Mesh.VertexBuffers[j];

                    if (vertexBuffer.Data == IntPtr.Zero)
                    {
                        throw new InvalidOperationException("VertexBuffer.Data == IntPtr.Zero");
                    }

                    updateCounter += vertexBuffer.Buffer.UpdateCounter;
                }

                // Rewrites the element's record when the slot now holds a different mesh, a
                // different position in the batch, a different vertex offset, a different
                // source-data version or a different transform.
                if (!ReferenceEquals(batchElement.MeshInfo, meshInfoElement) ||
                    batchElement.Id != i ||
                    batchElement.ElementOffset != elementOffset ||
                    batchElement.UpdateCounter != updateCounter ||
                    batchElement.CachedTransform != meshInfoElement.transform)
                {
                    // Only a different mesh in this slot makes the whole batch dirty; the other
                    // changes affect just this element.
                    this.isDirty |= !ReferenceEquals(batchElement.MeshInfo, meshInfoElement);
                    batchElement.IsDirty = true;
                    batchElement.Id = i;
                    batchElement.ElementOffset = elementOffset;
                    batchElement.MeshInfo = meshInfoElement;
                    batchElement.UpdateCounter = updateCounter;
                    batchElement.CachedTransform = meshInfoElement.transform;
                }
            }

            // The first element acts as template for the whole batch's material, input layouts and
            // index-buffer test.
            var meshInfoTemplate = this.auxMeshInfoArray[0];
            batchSetting.MeshTemplate = meshInfoTemplate;

            uint indexSize;
            // Indices are rebased into one range, so the format follows the batch's total vertex
            // count. For example, two meshes of 40000 vertices give 80000, which is over 65535, so
            // the batch uses UInt32 with 4-byte indices.
            if (batchSetting.ElementOffset > ushort.MaxValue)
            {
                batchSetting.IndexFormat = IndexFormat.UInt32;
                indexSize = 4;
            }
            else
            {
                batchSetting.IndexFormat = IndexFormat.UInt16;
                indexSize = 2;
            }

            batchSetting.IsDirty = this.isDirty;

            var vertexLayout = meshInfoTemplate.Mesh.InputLayouts.LayoutElements;
            var vertexLayoutCount = meshInfoTemplate.Mesh.InputLayouts.LayoutElements.Count;
            var bufferOffsetCount = vertexLayoutCount;

            if (meshInfoTemplate.Mesh.IndexBuffer != null)
            {
                bufferOffsetCount++;
            }
            else
            {
                // -1 tells BuildBatchElement to skip writing indices for this batch.
                batchSetting.IndexBufferOffsetIndex = -1;
            }

            // Each region starts on a 4-byte boundary; for example, 3 UInt16 indices take 6 bytes,
            // so the next region starts at 8.
            uint bufferAlignment = 4;

            // Align BatcherBuffer
            this.BufferSize = Common.Graphics.Helpers.AlignUp(this.BufferSize, bufferAlignment);

            // Calculate Index Buffer offset
            for (int i = 0; i < batchElementCount; i++)
            {
                // An element not already dirty is marked dirty when its index region moved or the
                // buffer grew since last frame, and its new start is recorded.
                ref BatchElement batchElement = ref this.batchElements[batchSetting.BatchElementIndex + i];
                if (!batchElement.IsDirty && (batchElement.StartIndexOffset != this.BufferSize || this.BufferSize > this.lastBufferSize))
                {
                    batchElement.IsDirty = true;
                    batchElement.StartIndexOffset = this.BufferSize;
                }

                // A batch's index regions are written back to back, so the first one's offset plus
                // the summed index count describes the whole batch.
                this.BufferOffsets[this.BufferOffsetCount++] = this.BufferSize;
                var elementBufferSize = (uint)(this.auxMeshInfoArray[i].Mesh.ElementCount * indexSize);
                this.BufferSize += elementBufferSize;
            }

            // Align BatcherBuffer
            this.BufferSize = Common.Graphics.Helpers.AlignUp(this.BufferSize, bufferAlignment);

            // Calculate Vertex offset
            batchSetting.VertexBufferOffsetIndex = this.BufferOffsetCount;
            // Vertex regions are grouped by layout: all elements of layout 0, then all of layout
            // 1, each group aligned, so one binding per layout covers the batch.
            for (int j = 0; j < vertexLayoutCount; j++)
            {
                var stride = vertexLayout[j].Stride;
                for (int i = 0; i < batchElementCount; i++)
                {
                    ref BatchElement batchElement = ref this.batchElements[batchSetting.BatchElementIndex + i];

                    if (!batchElement.IsDirty && (batchElement.StartVertexOffset != this.BufferSize || this.BufferSize > this.lastBufferSize))
                    {
                        batchElement.IsDirty = true;
                        batchElement.StartVertexOffset = this.BufferSize;
                    }

                    this.BufferOffsets[this.BufferOffsetCount++] = this.BufferSize;

                    // For example, 100 vertices with a 32-byte stride take 3200 bytes.
                    var elementBufferSize = stride * this.auxVertexCountByElement[i];
                    this.BufferSize += elementBufferSize;
                }

                // Align BatcherBuffer
                this.BufferSize = Common.Graphics.Helpers.AlignUp(this.BufferSize, bufferAlignment);
            }

            return batchSetting.BatchRenderUnit;
        }

        public override unsafe void Collect()
        {
            base.Collect();

            // Nothing was emitted this frame, so no buffer is created, filled or mapped.
            if (this.BatchSettingCount == 0)
            {
                return;
            }

            // Grows the buffer to this frame's total when the current one is too small.
            this.EnsureBufferCapacity(this.BufferSize);

            // Batches write disjoint regions of bufferData given by BufferOffsets, which lets them
            // be built in parallel.
            Parallel.For(0, this.BatchSettingCount, this.collectForAction);

            var memory = this.GraphicsContext.MapMemory(this.Buffer, MapMode.Write);
            // The whole CPU block, including elements not rebuilt this frame, is copied into the
            // mapped GPU buffer.
            Unsafe.CopyBlock(memory.Data.ToPointer(), this.bufferData.ToPointer(), this.bufferCapacity);
            this.GraphicsContext.UnmapMemory(this.Buffer);

            // Cleared after the build, so a reallocation forces a full rebuild only in the frame
            // that caused it.
            this.bufferDirty = false;
        }

        private void CollectForAction(int batchIndex)
        {
            this.BuildBatchSetting(batchIndex, this.bufferData.ToInt64());
        }

        protected override void Destroy()
        {
            base.Destroy();
            // The current buffer pair is queued and then freed together with every other queued
            // pair below.
            this.DestroyBuffers();

            foreach (var bufferInfo in this.BuffersToDelete)
            {
                bufferInfo.Delete();
            }

            this.BuffersToDelete.Clear();
            this.Buffer = null;
            this.Buffers = null;
            this.bufferData = IntPtr.Zero;
            this.bufferCapacity = 0;

            // Clearing drops the references to meshes, buffers and render units held by reused
            // slots.
            Array.Clear(this.BatchSettings, 0, this.BatchSettings.Length);
            Array.Clear(this.batchElements, 0, this.batchElements.Length);
        }

        private void EnsureBufferCapacity(uint newBufferCapacity)
        {
            // Capacity only grows; a frame that needs less keeps the larger buffer.
            if (this.bufferCapacity >= newBufferCapacity)
            {
                return;
            }

            this.DestroyBuffers();

            // The new buffer is exactly the requested size, with no extra headroom.
            this.bufferCapacity = newBufferCapacity;

            var bufferDescription = new BufferDescription(this.bufferCapacity, BufferFlags.IndexBuffer | BufferFlags.VertexBuffer, ResourceUsage.Dynamic, ResourceCpuAccess.Write);
            this.Buffer = this.GraphicsContext.Factory.CreateBuffer(ref bufferDescription);
            this.Buffers = new[] { this.Buffer };
            // Marshal.AllocHGlobal returns uninitialized memory, which is why bufferDirty below
            // forces every element to be rewritten.
            this.bufferData = Marshal.AllocHGlobal((int)this.bufferCapacity);

            this.bufferDirty = true;
        }

        private void DestroyBuffers()
        {
            this.BuffersToDelete.Add(new BufferInfo
            {
                Buffer = this.Buffer,
                BufferData = this.bufferData
            });
        }

        private void BuildBatchSetting(int batchIndex, long dataPtr)
        {
            // Growth since last frame can shift offsets, so every element of every batch is
            // rebuilt.
            bool anySizeChange = this.BufferSize > this.lastBufferSize;
            ref var batchSetting = ref this.BatchSettings[batchIndex];

            for (int index = 0; index < batchSetting.BatchElementCount; index++)
            {
                ref var batchElement = ref this.batchElements[index + batchSetting.BatchElementIndex];
                // Otherwise only the elements flagged in EmitBatch, or all elements of a flagged
                // batch, are rewritten.
                if (this.bufferDirty | anySizeChange || batchSetting.IsDirty || batchElement.IsDirty)
                {
                    this.BuildBatchElement(ref batchSetting, ref batchElement, dataPtr);
                    batchElement.IsDirty = false;
                }
            }

            // The layout count comes from the template mesh and sets how many vertex bindings the
            // batch uses.
            int layoutLen = batchSetting.MeshTemplate.InputLayouts.LayoutElements.Count;

            ArrayHelpers.Resize(ref batchSetting.VertexBuffers, layoutLen);
            ArrayHelpers.Resize(ref batchSetting.VertexBufferOffsets, layoutLen);

            for (int i = 0; i < layoutLen; i++)
            {
                batchSetting.VertexBuffers[i] = this.Buffer;
                // Each layout is bound at its first element's offset; with 3 elements, layout 1
                // starts at BufferOffsets[VertexBufferOffsetIndex + 3].
                batchSetting.VertexBufferOffsets[i] = this.BufferOffsets[batchSetting.VertexBufferOffsetIndex + (i * batchSetting.BatchElementCount)];
            }

            batchSetting.IsDirty = false;
        }

        private void BuildBatchElement(ref BatchSetting batchSetting, ref BatchElement batchElement, long dataPtr)
        {
            // BuildIndexBuffer
            if (batchSetting.IndexBufferOffsetIndex >= 0)
            {
                // Id is the element's position in its batch, so this picks its slot among the
                // batch's index offsets.
                var batchElementIndex = batchSetting.IndexBufferOffsetIndex + batchElement.Id;
                var offset = this.BufferOffsets[batchElementIndex];
                // ElementOffset is added to every index so the element addresses its own vertices
                // inside the concatenated vertex region.
                this.BuildIndexBuffer(batchElement.MeshInfo.Mesh.IndexBuffer, dataPtr + offset, (uint)batchElement.MeshInfo.Mesh.ElementCount, batchElement.ElementOffset, batchSetting.IndexFormat);
            }

            var vertexBufferCount = batchElement.MeshInfo.Mesh.VertexBuffers.Length;
            var matrix = batchElement.MeshInfo.Transform;

            // BuildVertexBuffer
            for (int j = 0; j < vertexBufferCount; j++)
            {
                this.BuildVertexBuffer(ref batchSetting, ref batchElement, dataPtr, ref matrix, j);
            }
        }

        private unsafe void BuildVertexBuffer(ref BatchSetting batchSetting, ref BatchElement batchElement, long dataPtr, ref Matrix4x4 transform, int vertexBufferIndex)
        {
            // Offsets are stored layout by layout: for element 2 of a 3-element batch, vertex
            // buffer 1 reads slot VertexBufferOffsetIndex + 2 + 3.
            var batchElementIndex = batchSetting.VertexBufferOffsetIndex + batchElement.Id + (vertexBufferIndex * batchSetting.BatchElementCount);
            var offset = this.BufferOffsets[batchElementIndex];
            var vertexBuffer = batchElement.MeshInfo.Mesh.VertexBuffers[vertexBufferIndex];

            var vertexBufferPtr = vertexBuffer.Data.ToInt64();
            var destinationPtr = dataPtr + offset;

            var stride = vertexBuffer.LayoutDescription.Stride;
            var copySize = (uint)vertexBuffer.Size;

            // Copies all attributes unchanged first; the loop below then overwrites only
            // positions, normals and tangents in place.
            Unsafe.CopyBlock((void*)destinationPtr, (void*)vertexBufferPtr, copySize);

            for (int i = 0; i < vertexBuffer.LayoutDescription.Elements.Count; i++)
            {
                var elem = vertexBuffer.LayoutDescription.Elements[i];
                var sourcePtr = vertexBuffer.Data.ToInt64() + elem.Offset;
                var targetPtr = destinationPtr + elem.Offset;

                switch (elem.Semantic)
                {
                    // Positions use the full transform, translation included, which leaves the
                    // vertices in world space; this is why BatchRenderUnit sets World to identity.
                    case ElementSemanticType.Position:
                        for (int j = 0; j < batchElement.VertexCount; j++)
                        {
                            Vector3.Transform((Vector3*)sourcePtr, ref transform, (Vector3*)targetPtr);

                            // Next ptrs
                            targetPtr += stride;
                            sourcePtr += stride;
                        }

                        break;
                    // Normals and tangents use TransformNormal, which ignores the translation
                    // part.
                    case ElementSemanticType.Normal:
                    case ElementSemanticType.Tangent:
                        for (int j = 0; j < batchElement.VertexCount; j++)
                        {
                            Vector3.TransformNormal((Vector3*)sourcePtr, ref transform, (Vector3*)targetPtr);

                            // Next ptrs
                            targetPtr += stride;
                            sourcePtr += stride;
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a index buffer.
        /// </summary>
        /// <param name="indexBuffer">The source index buffer.</param>
        /// <param name="destinationPtr">The destination data ptr.</param>
        /// <param name="elementCount">The element count.</param>
        /// <param name="elementOffset">The element offset.</param>
        /// <param name="indexFormat">The target index format.</param>
        private unsafe void BuildIndexBuffer(IndexBuffer indexBuffer, long destinationPtr, uint elementCount, uint elementOffset, IndexFormat indexFormat)
        {
            var elementSize = indexBuffer.ElementSizeInBytes;
            long indexBufferPtr = indexBuffer.Data.ToInt64();

            // Fast path: the indices need no rebasing and no format change, so they are copied as
            // raw bytes.
            if (elementOffset == 0 && indexBuffer.IndexFormat == indexFormat)
            {
                Unsafe.CopyBlock((void*)destinationPtr, (void*)indexBufferPtr, elementCount * (uint)elementSize);
            }
            else
            {
                // Each source index is read in its own format, the element offset is added, and
                // the result is written in the batch format; for example, with offset 100, source
                // index 5 becomes 105.
                switch (indexFormat)
                {
                    case IndexFormat.UInt16:
                        {
                            var dst = (ushort*)destinationPtr;
                            switch (indexBuffer.IndexFormat)
                            {
                                case IndexFormat.UInt16:
                                    {
                                        var src = (ushort*)indexBufferPtr;
                                        for (int i = 0; i < elementCount; i++)
                                        {
                                            *dst = (ushort)(*(src) + elementOffset);
                                            dst++;
                                            src++;
                                        }

                                        break;
                                    }

                                // Narrowing to ushort happens when EmitBatch chose UInt16 because
                                // the batch's total vertex count fits in 16 bits.
                                case IndexFormat.UInt32:
                                    {
                                        var src = (uint*)indexBufferPtr;
                                        for (int i = 0; i < elementCount; i++)
                                        {
                                            *dst = (ushort)(*(src) + elementOffset);
                                            dst++;
                                            src++;
                                        }

                                        break;
                                    }
                            }
                        }

                        break;
                    case IndexFormat.UInt32:
                        {
                            var dst = (uint*)destinationPtr;
                            switch (indexBuffer.IndexFormat)
                            {
                                case IndexFormat.UInt16:
                                    {
                                        var src = (ushort*)indexBufferPtr;
                                        for (int i = 0; i < elementCount; i++)
                                        {
                                            *dst = *src + elementOffset;
                                            dst++;
                                            src++;
                                        }

                                        break;
                                    }

                                case IndexFormat.UInt32:
                                    {
                                        var src = (uint*)indexBufferPtr;
                                        for (int i = 0; i < elementCount; i++)
                                        {
                                            *dst = *src + elementOffset;
                                            dst++;
                                            src++;
                                        }

                                        break;
                                    }
                            }
                        }

                        break;
                }
            }
        }
    }
}
