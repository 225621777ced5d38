/*
 * Manages GPU memory for many point clouds that share one growing list of fixed-size point
 * buffers, each cloud owning a contiguous range of global point indices. AllocateResources
 * reserves a cloud's range. AddPoints streams chunks into that range through reusable upload
 * buffers and the Distribute compute effect, adding buffers as the assigned total grows.
 * GetCloudPoints reads a range back through a CPU-readable staging buffer. When a point cloud
 * entity is removed, its range is queued; Update later compacts the buffers, moves later clouds'
 * offsets down and pushes the buffers and draw settings to the render path's draw context, so
 * Initialize must run before Update.
 */
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Microsoft.Extensions.Logging;
using PointCloud.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Typhoon.Effects.Rendering;
using Typhoon.PlugIns;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Typhoon.Features.ProgressiveRendering
{
    /// <summary>
    /// A global point index p lives in buffer p / MaxPointsPerBuffer at element p %
    /// MaxPointsPerBuffer; every read, write and copy below splits indices this way.
    /// </summary>
    internal class PointDataManager : UpdatableSceneManager
    {
        /// <summary>
        /// Copied into DrawContext.PixelSize on every Update.
        /// </summary>
        public uint PointSize = 1; // Size of the points in pixels.
        /// <summary>
        /// Caps the points taken per AddPoints call, sizes the upload and index buffers, and caps
        /// each readback and compaction copy.
        /// </summary>
        public const int MaxChunkSize = 10_000_000; // 10 million points in memory.
        /// <summary>
        /// Passed to the draw context as PointsToProjectPerFrame on every Update.
        /// </summary>
        public int MaxPointsPerFrame = 10_000_000;
        /// <summary>
        /// Buffers are always added at this capacity, so allocatedPoints stays a multiple of it.
        /// Example: index 250,000,000 is in buffer 2 at element 50,000,000.
        /// </summary>
        private const int MaxPointsPerBuffer = 100_000_000; // 100 million points per render buffer.
        /// <summary>
        /// Selects the COLOR_SELECTION directive instead of COLOR_SELECTION_OFF in Update.
        /// </summary>
        public bool ViewSelectedPoints;

        /// <summary>
        /// The total number of allocated points in the manager.
        /// </summary>
        private uint allocatedPoints;

        /// <summary>
        /// The number of points that currently have been assigned a memory region.
        /// </summary>
        private uint asignedPoints;

        /// <summary>
        /// The number of points that currently are loaded into the point buffer manager.
        /// </summary>
        private uint uploadedPoints;
        /// <summary>
        /// Only feeds the debug name of each new point buffer and rises by one per buffer.
        /// </summary>
        private uint pointBufferID;

        [BindService(true)]
        private GraphicsContext graphicsContext;
        [BindService(true)]
        private AssetsService assetsService;
        [BindService(true)]
        private ILogger logger;

        // Buffers.
        private Buffer[] pointsBuffers;
        /// <summary>
        /// Shared by every load in progress; created on demand and freed when
        /// importResourcesCounter returns to zero.
        /// </summary>
        private Buffer uploadBuffer;
        private Buffer distributeIndicesBuffer;
        /// <summary>
        /// Exists only while GetCloudPoints runs.
        /// </summary>
        private Buffer exportBuffer;
        /// <summary>
        /// Raised only when AddPoints finds the import buffers missing, and lowered when a cloud
        /// finishes loading; the buffers are freed when it reaches zero.
        /// </summary>
        private uint importResourcesCounter;

        /// <summary>
        /// Held by AddPoints and by each compaction, because both change the point buffers and the
        /// counters.
        /// </summary>
        private Mutex importMutex;

        /// <summary>
        /// Compute effect that writes uploaded points into the point buffers at the uploaded
        /// indices; it needs the buffers bound through SetPointBuffers.
        /// </summary>
        private Distribute distribute;
        private CommandQueue computeQueue;

        /// <summary>
        /// Source of DrawContext; set in Initialize, so DrawContext cannot be read before that.
        /// </summary>
        private ProgressiveRenderPath progressiveRenderPath;
        [BindSceneManager(false, true)]
        private EntityManager entityManager;

        /// <summary>
        /// Counts points actually written to the GPU, not points reserved.
        /// </summary>
        public uint NumPoints => uploadedPoints;
        public uint NumAssignedPoints => asignedPoints;

        public ColorMode CurrentColorMode { get; internal set; }

        /// <summary>
        /// True only between the first AddPoints that creates the buffers and the
        /// DisposeImportResources call that frees them.
        /// </summary>
        private bool ImportResourcesCreated => uploadBuffer != null && distributeIndicesBuffer != null;

        private ProgressiveDrawContext DrawContext =>
            progressiveRenderPath.DrawContext;

        /// <summary>
        /// Must run before AddPoints or Update: it sets the render path and creates the effect, the
        /// compute queue and the mutex.
        /// </summary>
        public void Initialize(ProgressiveRenderPath progressiveDrawContext)
        {
            this.progressiveRenderPath = progressiveDrawContext;

            Effect effect = assetsService.Load<Effect>(EvergineContent.Effects.Rendering.Distribute);
            distribute = new Distribute(effect);

            // Points are distributed on this compute queue, separately from rendering.
            computeQueue = graphicsContext.Factory.CreateCommandQueue(CommandQueueType.Compute);
            importMutex = new Mutex();
        }

        /// <summary>
        /// Filled by OnPointCloudRemoved and drained by Update at one entry per frame.
        /// </summary>
        private Queue<CompactInfo> pendingCompactions = new Queue<CompactInfo>();

        public override void Update(TimeSpan gameTime)
        {
            // One compaction per frame spreads the GPU copy work over frames when several clouds
            // are removed at once.
            if (pendingCompactions.Count > 0)
            {
                var compact = pendingCompactions.Dequeue();
                // Serialised with the loads' AddPoints, which run on their own threads and use the
                // same buffers and counters.
                importMutex.WaitOne();
                CompactBuffers(compact.BufferOffset, compact.Count);
                importMutex.ReleaseMutex();
            }

            // Re-sent each frame so that buffer lists replaced by AddPoints or by compaction reach
            // the renderer.
            DrawContext.PointsBuffers = pointsBuffers;
            DrawContext.PixelSize = PointSize;
            DrawContext.PointsToProjectPerFrame = (uint)MaxPointsPerFrame;
            DrawContext.SelectionColorDirective = ViewSelectedPoints ? "COLOR_SELECTION" : "COLOR_SELECTION_OFF";
            DrawContext.RenderColorDirectiveName = CurrentColorMode == ColorMode.Label ? "COLOR_LABEL" : "COLOR_POINT";
        }

        /// <summary>
        /// uint.MaxValue marks a cloud with no range yet, so a second call does nothing. Ranges are
        /// handed out back to back: clouds of 5,000,000 and 3,000,000 points get offsets 0 and
        /// 5,000,000, and asignedPoints becomes 8,000,000. No GPU memory is allocated here.
        /// </summary>
        public void AllocateResources(PointCloudDrawable pointCloud)
        {
            if (pointCloud.BufferOffset == uint.MaxValue)
            {
                pointCloud.BufferOffset = this.asignedPoints;
                this.asignedPoints += pointCloud.NumPoints;
                // The prime is the one CreateDistributeIndices uses for this cloud in AddPoints.
                pointCloud.Prime = PrimeNumber.PreviousPrimeCongruent3Mod4(pointCloud.NumPoints);
            }
        }

        /// <summary>
        /// Uploads one chunk of a cloud whose range was reserved by AllocateResources, blocking
        /// until the GPU work ends; loads on several threads are serialised by importMutex.
        /// </summary>
        public void AddPoints(ref CloudPoint[] cloudPoints, PointCloudDrawable pointCloud, bool useIndexer = true)
        {
            // Example: an array of 12,000,000 points for a cloud with 3,000,000 still to load
            // gives 3,000,000; the rest of the array is not uploaded.
            uint numPoints = (uint)Math.Min(cloudPoints.Length, MaxChunkSize);
            numPoints = Math.Min(numPoints, pointCloud.NumPoints - pointCloud.LoadedPoints);

            // Taken before the import resources and counters are touched, and released only after
            // the GPU work and counter updates finish.
            importMutex.WaitOne();

            if (!ImportResourcesCreated)
            {
                CreateImportResources();
            }

            // Grows until every assigned range has memory. Example: 250,000,000 assigned and 0
            // allocated adds three buffers, giving 300,000,000.
            while (this.asignedPoints > this.allocatedPoints)
            {
                logger.LogInformation($"Current allocated points: {this.allocatedPoints}");
                logger.LogInformation($"Current assigned points: {this.asignedPoints}");
                logger.LogInformation($"Allocating new point buffer with {MaxPointsPerBuffer} points capacity");

                // Create a new point buffer and add it to the points buffers.
                Buffer newPointBuffer = this.CreatePointBuffer(MaxPointsPerBuffer);
                allocatedPoints += MaxPointsPerBuffer;
                if (this.pointsBuffers == null)
                {
                    this.pointsBuffers = new Buffer[1];
                    this.pointsBuffers[0] = newPointBuffer;
                }
                else
                {
                    // The list is replaced by a copy that is one element longer instead of being
                    // resized in place.
                    Buffer[] allBuffers = new Buffer[this.pointsBuffers.Length + 1];
                    Array.Copy(this.pointsBuffers, allBuffers, this.pointsBuffers.Length);
                    allBuffers[this.pointsBuffers.Length] = newPointBuffer;

                    this.pointsBuffers = allBuffers;
                }

                // Update the distribute shader to use the new buffers.
                this.SetPointBuffers(this.distribute);
                this.DrawContext.PointsBuffers = this.pointsBuffers;

                logger.LogInformation($"New allocated points: {this.allocatedPoints}");
            }

            uint[] distributeIndices;
            if (useIndexer)
            {
                // Indices are built from the cloud's prime and its loaded count, so each chunk
                // continues where the previous one stopped.
                distributeIndices = Mathematics.CreateDistributeIndices(numPoints, pointCloud.Prime, pointCloud.LoadedPoints);
            }
            else
            {
                // Without the indexer, indices run sequentially from the cloud's own loaded count,
                // so the chunks fill the cloud's range front to back.
                distributeIndices = Enumerable.Range((int)pointCloud.LoadedPoints, (int)numPoints).Select(i => (uint)i).ToArray();
            }

            var calculatedBB = Mathematics.CreateBoundingBoxFromPoints(cloudPoints);
            // The box is moved by the file's coordinate system fix before it is merged.
            calculatedBB.Transform(pointCloud.PointCloudFileInfo.CoordinateSystemFix);

            // The first chunk's box is the cloud's box; later chunks are merged into it.
            pointCloud.BoundingBox = pointCloud.BoundingBox.HasValue ? BoundingBox.CreateMerged(pointCloud.BoundingBox.Value, calculatedBB) : calculatedBB;

            // Only numPoints elements are written, matching the capacity of the upload buffer.
            this.graphicsContext.UpdateBufferData(this.uploadBuffer, cloudPoints, numPoints);
            this.graphicsContext.UpdateBufferData(this.distributeIndicesBuffer, distributeIndices);

            CommandBuffer cmd = this.computeQueue.CommandBuffer();
            cmd.Begin();

            this.distribute.InputBuffer = this.uploadBuffer;
            this.distribute.DistributeIndicesBuffer = this.distributeIndicesBuffer;
            // The cloud's BufferOffset goes to the shader next to the count and the indices.
            this.distribute.ParamsBuffer_NumPoints = numPoints;
            this.distribute.ParamsBuffer_Offset = pointCloud.BufferOffset;
            // Dispatches over the numPoints points of this chunk.
            this.distribute.Run1D(cmd, numPoints, 1024, "Default");

            cmd.End();
            cmd.Commit();
            this.computeQueue.Submit();
            // Waiting here lets the next call rewrite the shared upload buffers, and makes the
            // counters below describe finished work.
            this.computeQueue.WaitIdle();

            this.uploadedPoints += numPoints;
            pointCloud.LoadedPoints += numPoints;

            // A finished cloud gives back its share of the import resources while the mutex is
            // still held.
            if (pointCloud.IsPointCloudLoaded)
            {
                this.DisposeImportResources();
            }

            importMutex.ReleaseMutex();
        }               

        /// <summary>
        /// Copies a cloud's range back to the CPU chunk by chunk and returns its points, leaving
        /// out points whose top RGBLabel bit is set. With applyCoordinatesFix the fixed world
        /// transform is applied; otherwise the world transform is applied only when it is not the
        /// identity.
        /// </summary>
        public unsafe CloudPoint[] GetCloudPoints(PointCloudDrawable pointCloud, bool applyCoordinatesFix = false)
        {
            // The staging buffer holds one chunk at most and is reused for every chunk.
            uint numPointsToRead = Math.Min(pointCloud.NumPoints, MaxChunkSize);
            this.CreateExportResources(numPointsToRead * (uint)sizeof(CloudPoint));

            // A global index: it starts at the cloud's offset and stops at offset plus NumPoints.
            uint readedPoints = pointCloud.BufferOffset;
            List<CloudPoint> pointCloudList = new List<CloudPoint>();
            // Reserves the full count, although removed points are skipped and the list can end up
            // shorter.
            pointCloudList.Capacity = (int)pointCloud.NumPoints;

            // A separate queue, disposed after the loop.
            var copyQueue = this.graphicsContext.Factory.CreateCommandQueue(CommandQueueType.Compute);

            do
            {
                // Example: offset 95,000,000 and 12,000,000 points. The first pass reads
                // min(12,000,000, 10,000,000), capped by the end of buffer 0 to 5,000,000. The
                // next pass starts at buffer 1, element 0, and reads the remaining 7,000,000.
                uint pointsToRead = Math.Min(pointCloud.NumPoints + pointCloud.BufferOffset - readedPoints, MaxChunkSize);
                uint bufferIndex = readedPoints / MaxPointsPerBuffer;
                uint readOffset = readedPoints % MaxPointsPerBuffer;
                // One copy cannot cross into the next buffer, so the read stops at this buffer's
                // end.
                pointsToRead = Math.Min(pointsToRead, MaxPointsPerBuffer - readOffset);

                CommandBuffer cmd = copyQueue.CommandBuffer();
                cmd.Begin();
                cmd.CopyBufferDataTo(
                    this.pointsBuffers[bufferIndex],
                    this.exportBuffer,
                    pointsToRead * (uint)Unsafe.SizeOf<CloudPoint>(),
                    readOffset * (uint)Unsafe.SizeOf<CloudPoint>());
                cmd.End();
                cmd.Commit();
                copyQueue.Submit();
                copyQueue.WaitIdle();


                // Mapped only after WaitIdle, so the copied data is complete; transforms are
                // applied in place in the mapped memory.
                CloudPoint* pointsData = (CloudPoint*)this.graphicsContext.MapMemory(this.exportBuffer).Data;

                if (applyCoordinatesFix)
                {
                    CloudPointsTransformation.Apply(pointsData, pointsToRead, pointCloud.GetFixedWorldTransform());
                }
                else if (pointCloud.Transform.WorldTransform != Matrix4x4.Identity)
                {
                    CloudPointsTransformation.Apply(pointsData, pointsToRead, pointCloud.Transform.WorldTransform);
                }

                for (int i = 0; i < pointsToRead; i++)
                {
                    if ((pointsData[i].RGBLabel & 0x80000000) != 0) // If first bit set to 1, the point has been removed.
                    {
                        continue;
                    }
                    else
                    {
                        // Keeps the low 24 bits of RGBLabel and the low 16 bits of Label in the
                        // returned points.
                        pointsData[i].RGBLabel &= 0xFFFFFF; // set label as 0 - 2^8
                        pointsData[i].Label &= 0xFFFF;
                        pointCloudList.Add(pointsData[i]);
                    }
                }

                // Unmapped before the next copy writes into the same staging buffer.
                graphicsContext.UnmapMemory(this.exportBuffer);

                readedPoints += pointsToRead;
            }
            while (readedPoints < pointCloud.NumPoints + pointCloud.BufferOffset);

            copyQueue.Dispose();
            this.DisposeExportResources();

            return pointCloudList.ToArray();
        }

        /// <summary>
        /// Finds the first point cloud entity whose loaded range holds the global index and returns
        /// its fixed world transform. Example: offset 5,000,000 with 3,000,000 loaded covers
        /// 5,000,000 to 7,999,999. If no cloud matches, the identity is returned.
        /// </summary>
        public Matrix4x4 GetTransformForPoint(uint pointId)
        {
            foreach (var pointCloudEntity in entityManager.FindAllByTag(FileType.PointCloud.ToString()))
            {
                var pointCloud = pointCloudEntity.FindComponent<PointCloudDrawable>();
                if (pointCloud.BufferOffset <= pointId && pointId < pointCloud.BufferOffset + pointCloud.LoadedPoints)
                {
                    return pointCloud.GetFixedWorldTransform();
                }
            }
            return Matrix4x4.Identity;
        }

        /// <summary>
        /// Subscribes to removals of point cloud entities, which is how ranges reach the compaction
        /// queue.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            entityManager.GetEntityTagCollection(FileType.PointCloud.ToString()).OnEntityRemoved += OnPointCloudRemoved;
        }

        #region BufferHandling

        /// <summary>
        /// Creates a new Evergine point buffer with the spesified number of point elements.
        /// </summary>
        /// <param name="numPoints"></param>
        /// <returns></returns>
        private Buffer CreatePointBuffer(uint numPoints)
        {
            // GPU-only memory with unordered access, so the compute effect can write into it and
            // the copies can read it. Its size is the stride times the point count.
            BufferDescription pointBufferDesc = new BufferDescription()
            {
                Flags = BufferFlags.ConstantBuffer | BufferFlags.UnorderedAccess | BufferFlags.ShaderResource,
                Usage = ResourceUsage.Default,
                CpuAccess = ResourceCpuAccess.None,
                StructureByteStride = Unsafe.SizeOf<CloudPoint>(),
                SizeInBytes = (uint)(Unsafe.SizeOf<CloudPoint>() * numPoints),
            };

            // Names run PointBuffer_0, PointBuffer_1 and so on, across all buffers ever made,
            // scratch buffers included.
            return this.graphicsContext.Factory.CreateBuffer(ref pointBufferDesc, $"PointBuffer_{this.pointBufferID++}");
        }

        /// <summary>
        /// Creates grpahics resources needed for uploading points, such as the upload buffer and command queue.
        /// </summary>
        private void CreateImportResources()
        {
            // The buffers are created only when the counter is zero; every call raises the
            // counter.
            if (importResourcesCounter == 0)
            {
                // Rebuilds the effect and the queue when they are missing, as Initialize does.
                if (this.computeQueue == null) 
                {
                    Effect effect = assetsService.Load<Effect>(EvergineContent.Effects.Rendering.Distribute);
                    distribute = new Distribute(effect);

                    computeQueue = graphicsContext.Factory.CreateCommandQueue(CommandQueueType.Compute);
                }

                // Create a reusable buffer to upload points to the gpu.
                BufferDescription uploadBufferDesc = new BufferDescription()
                {
                    Flags = BufferFlags.ConstantBuffer | BufferFlags.ShaderResource,
                    Usage = ResourceUsage.Dynamic,
                    CpuAccess = ResourceCpuAccess.Write,
                    StructureByteStride = Unsafe.SizeOf<CloudPoint>(),
                    SizeInBytes = (uint)(Unsafe.SizeOf<CloudPoint>() * MaxChunkSize)
                };

                // Create a reusable buffer to upload the distribute indices.
                BufferDescription distributeIndicesBufferDesc = new BufferDescription()
                {
                    Flags = BufferFlags.ConstantBuffer | BufferFlags.ShaderResource,
                    Usage = ResourceUsage.Dynamic,
                    CpuAccess = ResourceCpuAccess.Write,
                    StructureByteStride = Unsafe.SizeOf<uint>(),
                    SizeInBytes = (uint)(Unsafe.SizeOf<uint>() * MaxChunkSize)
                };

                // Both buffers hold MaxChunkSize elements, matching the cap AddPoints puts on
                // numPoints.
                this.uploadBuffer = this.graphicsContext.Factory.CreateBuffer(ref uploadBufferDesc, "UploadBuffer");
                this.distributeIndicesBuffer = this.graphicsContext.Factory.CreateBuffer(ref distributeIndicesBufferDesc, "DistributeIndicesBuffer");
            }

            this.importResourcesCounter++;
        }

        private void DisposeImportResources()
        {
            // Called once per finished cloud; the shared buffers go only when the counter reaches
            // zero.
            importResourcesCounter--;
            if(importResourcesCounter == 0)
            {
                this.uploadBuffer?.Dispose();
                this.uploadBuffer = null;

                this.distributeIndicesBuffer?.Dispose();
                this.distributeIndicesBuffer = null;
            }
        }

        /// <summary>
        /// A staging buffer the CPU can read, so GetCloudPoints can map it after each copy.
        /// </summary>
        private void CreateExportResources(uint exportBufferSizeInBytes)
        {
            // Export buffer.
            BufferDescription exportBufferDesc = new BufferDescription()
            {
                Flags = BufferFlags.None,
                Usage = ResourceUsage.Staging,
                CpuAccess = ResourceCpuAccess.Read,
                StructureByteStride = 0,
                SizeInBytes = exportBufferSizeInBytes,
            };

            this.exportBuffer = this.graphicsContext.Factory.CreateBuffer(ref exportBufferDesc);
        }

        private void DisposeExportResources()
        {
            this.exportBuffer?.Dispose();
            this.exportBuffer = null;
        }

        /// <summary>
        /// Only fully loaded clouds with points are queued; their global range is recorded. The
        /// compaction itself waits for Update, which takes the mutex.
        /// </summary>
        private void OnPointCloudRemoved(object sender, Entity entity)
        {
            var pointCloud = entity.FindComponent<PointCloudDrawable>();

            if (pointCloud.IsPointCloudLoaded && pointCloud.LoadedPoints > 0)
            {
                pendingCompactions.Enqueue(new CompactInfo
                {
                    BufferOffset = pointCloud.BufferOffset,
                    Count = pointCloud.LoadedPoints
                });
            }
        }

        /// <summary>
        /// Removes the points that ocupied the specified range, and shifts the rest of buffers
        /// to the begining.
        /// </summary>
        /// <param name="removedOffset">The offset from where points will be removed.</param>
        /// <param name="removedCount">The number of points that will be removed.</param>
        private void CompactBuffers(uint removedOffset, uint removedCount)
        {
            // Nothing is uploaded or nothing is removed, so no buffers or counters change.
            if (this.uploadedPoints <= 0 || removedCount <= 0)
            {
                return;
            }

            logger.LogInformation($"Compacting buffers after removing {removedCount} points at offset {removedOffset}");

            // Shift all points after removed region to fill the gap. A cloud still streaming in has
            // its points spread over its whole range, so the shift runs to the end of the assigned
            // ranges that have memory, not just over the uploaded count.
            uint shiftEnd = Math.Min(this.asignedPoints, this.allocatedPoints);
            // True only if points lie after the removed range. Example: shiftEnd 8,000,000 and
            // range 0 to 5,000,000 shifts the 3,000,000 points at 5,000,000 down to 0.
            if (removedOffset < shiftEnd - removedCount)
            {
                uint pointsToShift = shiftEnd - removedOffset - removedCount;
                // The scratch buffer holds one chunk and is reused for every copy.
                uint chunkSize = Math.Min(pointsToShift, MaxChunkSize);
                // The copy runs from front to back with dst below src, so each chunk reads points
                // that no earlier chunk has written over. A chunk goes through a scratch buffer,
                // because its source and destination overlap when fewer points were removed than
                // it holds.
                Buffer scratchBuffer = this.CreatePointBuffer(chunkSize);
                // The source starts right after the removed range and the destination at its
                // start; both move forward together.
                uint srcPos = removedOffset + removedCount;
                uint dstPos = removedOffset;

                while (pointsToShift > 0)
                {
                    // A chunk is capped by MaxChunkSize and then, as in GetCloudPoints, by the end of
                    // the source and the destination buffer, because one copy cannot span two buffers.
                    uint toCopy = Math.Min(chunkSize, pointsToShift);

                    uint srcBufferIdx = srcPos / MaxPointsPerBuffer;
                    uint srcOffset = srcPos % MaxPointsPerBuffer;
                    uint dstBufferIdx = dstPos / MaxPointsPerBuffer;
                    uint dstOffset = dstPos % MaxPointsPerBuffer;
                    // Caps the copy by whichever of source or destination is nearer the end of its
                    // buffer. Example: srcPos 98,000,000 and dstPos 93,000,000 cap a 10,000,000
                    // chunk to 2,000,000.
                    toCopy = Math.Min(toCopy, MaxPointsPerBuffer - Math.Max(srcOffset, dstOffset));

                    // Create a separate queue for each copy operation.
                    var copyQueue = this.graphicsContext.Factory.CreateCommandQueue(CommandQueueType.Copy);
                    CommandBuffer cmd = copyQueue.CommandBuffer();
                    cmd.Begin();
                    // Source to scratch, then scratch to destination, recorded in one command
                    // buffer and run in that order.
                    cmd.CopyBufferDataTo(
                        this.pointsBuffers[srcBufferIdx],
                        scratchBuffer,
                        toCopy * (uint)Unsafe.SizeOf<CloudPoint>(),
                        srcOffset * (uint)Unsafe.SizeOf<CloudPoint>());
                    cmd.CopyBufferDataTo(
                        scratchBuffer,
                        this.pointsBuffers[dstBufferIdx],
                        toCopy * (uint)Unsafe.SizeOf<CloudPoint>(),
                        0,
                        dstOffset * (uint)Unsafe.SizeOf<CloudPoint>());
                    cmd.End();
                    cmd.Commit();
                    copyQueue.Submit();
                    // Each chunk is finished before the next one reads points it may have moved.
                    copyQueue.WaitIdle();

                    pointsToShift -= toCopy;
                    srcPos += toCopy;
                    dstPos += toCopy;
                    copyQueue.Dispose();
                }

                scratchBuffer.Dispose();
            }

            // Update counters.
            this.uploadedPoints -= removedCount;
            // Lowering the assigned total means the next AllocateResources starts right after the
            // compacted data.
            this.asignedPoints -= removedCount;
            foreach (var pointCloudEntity in entityManager.FindAllByTag(FileType.PointCloud.ToString()))
            {
                var pointCloud = pointCloudEntity.FindComponent<PointCloudDrawable>();
                if (pointCloud == null)
                {
                    continue;
                }

                // Only clouds above the removed range move down by its size; the prime is
                // recomputed from NumPoints as in AllocateResources.
                if (pointCloud.BufferOffset > removedOffset)
                {
                    pointCloud.BufferOffset -= removedCount;
                    pointCloud.Prime = PrimeNumber.PreviousPrimeCongruent3Mod4(pointCloud.NumPoints);
                }
            }

            // Compactions still queued for ranges after the removed one move down with them.
            pendingCompactions = new Queue<CompactInfo>(pendingCompactions.Select(c => c.BufferOffset > removedOffset
                ? new CompactInfo { BufferOffset = c.BufferOffset - removedCount, Count = c.Count }
                : c));

            // Deallocate unused buffers to free memory. A buffer that holds part of an assigned range
            // is still in use.
            uint buffersNeeded = (uint)Math.Ceiling((double)this.asignedPoints / MaxPointsPerBuffer);
            // A buffer is kept while any assigned index falls inside it. Example: 150,000,000
            // assigned needs two buffers.
            if (buffersNeeded < this.pointsBuffers.Length)
            {
                logger.LogInformation($"Deallocating unused point buffer. Used buffers: {buffersNeeded}, Allocated: {this.pointsBuffers.Length}");
                // Dispose extra buffers.
                for (int i = (int)buffersNeeded; i < this.pointsBuffers.Length; i++)
                {
                    this.pointsBuffers[i].Dispose();
                }

                // Update the main array with valid buffers.
                var tmp = new Buffer[buffersNeeded];
                Array.Copy(this.pointsBuffers, tmp, buffersNeeded);
                this.pointsBuffers = tmp;
                // Kept equal to the capacity of the buffers that remain.
                allocatedPoints = buffersNeeded * MaxPointsPerBuffer;

                // Re-bind remaining buffers to shader.
                SetPointBuffers(this.distribute);

                logger.LogInformation($"New allocated points: {this.allocatedPoints}");
            }

            // When the manager is empty, all counters reset, so the next cloud is assigned offset
            // 0. A cloud given its range but not streamed yet (its load goes on) keeps it.
            if ((this.pointsBuffers.Length == 0 || this.uploadedPoints == 0) && this.asignedPoints == this.uploadedPoints)
            {
                // Sets all counters to zero so the next cloud is assigned offset 0.
                allocatedPoints = 0;
                asignedPoints = 0;
                uploadedPoints = 0;
            }
        }


        /// <summary>
        /// Takes the shader as dynamic so the slots can be set by name. It clears slots
        /// PointBuffer0 to PointBuffer9, then binds the buffers in list order.
        /// </summary>
        private void SetPointBuffers(dynamic shader)
        {
            shader.PointBuffer0 = null;
            shader.PointBuffer1 = null;
            shader.PointBuffer2 = null;
            shader.PointBuffer3 = null;
            shader.PointBuffer4 = null;
            shader.PointBuffer5 = null;
            shader.PointBuffer6 = null;
            shader.PointBuffer7 = null;
            shader.PointBuffer8 = null;
            shader.PointBuffer9 = null;

            if (pointsBuffers.Length >= 1) shader.PointBuffer0 = this.pointsBuffers[0];
            if (pointsBuffers.Length >= 2) shader.PointBuffer1 = this.pointsBuffers[1];
            if (pointsBuffers.Length >= 3) shader.PointBuffer2 = this.pointsBuffers[2];
            if (pointsBuffers.Length >= 4) shader.PointBuffer3 = this.pointsBuffers[3];
            if (pointsBuffers.Length >= 5) shader.PointBuffer4 = this.pointsBuffers[4];
            if (pointsBuffers.Length >= 6) shader.PointBuffer5 = this.pointsBuffers[5];
            if (pointsBuffers.Length >= 7) shader.PointBuffer6 = this.pointsBuffers[6];
            if (pointsBuffers.Length >= 8) shader.PointBuffer7 = this.pointsBuffers[7];
            if (pointsBuffers.Length >= 9) shader.PointBuffer8 = this.pointsBuffers[8];
            if (pointsBuffers.Length >= 10) shader.PointBuffer9 = this.pointsBuffers[9];
        }
        #endregion
        /// <summary>
        /// A removed range in global point indices, waiting in pendingCompactions.
        /// </summary>
        private struct CompactInfo
        {
            public uint BufferOffset;
            public uint Count;
        }
        ;
    }

}
