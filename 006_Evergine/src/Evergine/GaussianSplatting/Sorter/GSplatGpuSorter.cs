/*
 * Sorts Gaussian splat indices on the GPU by how far each splat center lies along the camera's
 * view direction, using a 65536-bucket counting sort built from compute passes. Init copies the
 * centers into a structured buffer and records their bounding box. Update only does work when the
 * camera or transform has changed or an update was forced. It then projects the box corners to get
 * a depth range and records six dispatches into one command buffer: clear the buckets, compute
 * keys and counts, scan the counts in blocks, scan the block sums, add the block offsets, and
 * scatter splat indices into the order texture. Each pass ships as WGSL for WebGPU and as HLSL
 * compiled at runtime for DirectX11.
 */
namespace Evergine.GaussianSplatting.Sorter;

using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Mathematics;

public sealed class GSplatGpuSorter : IGSplatGpuSorter
{
    /// <summary>
    /// Number of depth buckets, and so of distinct sort keys. Reset and AddBlockOffsets assume it
    /// equals GroupSize * BlockCount, one thread per bucket.
    /// </summary>
    private const uint BucketCount = 65536;
    /// <summary>
    /// Threads per group. It matches the 256 in every shader's numthreads or workgroup_size and the
    /// 256-entry shared ScanData arrays.
    /// </summary>
    private const uint GroupSize = 256;
    /// <summary>
    /// 65536 / 256 = 256 blocks. This is exactly the 256 threads one ScanBlockSums group can
    /// handle, so the whole scan needs only two levels.
    /// </summary>
    private const uint BlockCount = BucketCount / GroupSize;
    private readonly GraphicsContext graphicsContext;

    private CommandQueue? commandQueue;
    /// <summary>
    /// WGSL sources as UTF-8 bytes, passed straight to CreateShader on WebGPU. DirectX11 ignores
    /// them and compiles the HLSL strings instead.
    /// </summary>
    private static readonly byte[] ResetShaderBytes = Encoding.UTF8.GetBytes(ResetShader);
    private static readonly byte[] KeyCountShaderBytes = Encoding.UTF8.GetBytes(KeyCountShader);
    private static readonly byte[] PrefixBlocksShaderBytes = Encoding.UTF8.GetBytes(PrefixBlocksShader);
    private static readonly byte[] ScanBlockSumsShaderBytes = Encoding.UTF8.GetBytes(ScanBlockSumsShader);
    private static readonly byte[] AddBlockOffsetsShaderBytes = Encoding.UTF8.GetBytes(AddBlockOffsetsShader);
    private static readonly byte[] ScatterShaderBytes = Encoding.UTF8.GetBytes(ScatterShader);

    private Buffer? paramsBuffer;
    private Buffer? centersBuffer;
    private Buffer? keysBuffer;
    private Buffer? countsBuffer;
    private Buffer? offsetsBuffer;
    private Buffer? blockSumsBuffer;
    private Buffer? blockOffsetsBuffer;

    private ResourceLayout? resetLayout;
    private ResourceLayout? keyCountLayout;
    private ResourceLayout? prefixBlocksLayout;
    private ResourceLayout? scanBlockSumsLayout;
    private ResourceLayout? addBlockOffsetsLayout;
    private ResourceLayout? scatterLayout;
    private ResourceSet? resetResourceSet;
    private ResourceSet? keyCountResourceSet;
    private ResourceSet? prefixBlocksResourceSet;
    private ResourceSet? scanBlockSumsResourceSet;
    private ResourceSet? addBlockOffsetsResourceSet;
    private ResourceSet? scatterResourceSet;
    private ComputePipelineState? resetPipeline;
    private ComputePipelineState? keyCountPipeline;
    private ComputePipelineState? prefixBlocksPipeline;
    private ComputePipelineState? scanBlockSumsPipeline;
    private ComputePipelineState? addBlockOffsetsPipeline;
    private ComputePipelineState? scatterPipeline;

    /// <summary>
    /// Storage texture that receives the sorted order. Texel n, read row by row, holds the index of
    /// the n-th splat in sorted order. It is kept across Init and DestroyResources so it can be
    /// attached before or after Init.
    /// </summary>
    private Texture? splatOrderTexture;

    /// <summary>
    /// Number of centers given to Init. It sizes the key buffer and limits the threads that do work
    /// in the key and scatter passes.
    /// </summary>
    private uint splatCount;
    /// <summary>
    /// Texel row width of the order texture. The scatter pass turns a linear slot into (slot %
    /// width, slot / width).
    /// </summary>
    private uint textureWidth;
    /// <summary>
    /// Axis-aligned box of all finite centers. Non-finite centers count as the origin.
    /// CreateSortParams projects its corners to get the depth range.
    /// </summary>
    private Vector3 boundsMin;
    private Vector3 boundsMax;
    private Vector3 cameraPosition;
    private Vector3 cameraDirection;
    private Matrix4x4 gsplatTransform;
    /// <summary>
    /// Camera and transform from the last sort that was submitted. ShouldUpdateCamera compares
    /// against them to skip sorts when nothing has moved.
    /// </summary>
    private Vector3 lastCameraPosition;
    private Vector3 lastCameraDirection;
    private Matrix4x4 lastGSplatTransform = Matrix4x4.Identity;
    /// <summary>
    /// Set by Init and by SetCamera's flag, cleared after a sort is dispatched or on Destroy. It
    /// makes the next Update sort even if the camera has not moved.
    /// </summary>
    private bool forceUpdate;
    /// <summary>
    /// True only between a completed Init and Destroy. Update does nothing while it is false.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Clears Counts and Offsets for all 65536 buckets, one thread each. It must run before the key
    /// pass because counts are accumulated atomically.
    /// </summary>
    private const string ResetShaderHlsl = @"
RWStructuredBuffer<uint> Counts : register(u0);
RWStructuredBuffer<uint> Offsets : register(u1);

[numthreads(256, 1, 1)]
void CS(uint3 globalId : SV_DispatchThreadID)
{
    uint i = globalId.x;
    if (i >= 65536u)
    {
        return;
    }

    Counts[i] = 0u;
    Offsets[i] = 0u;
}";

    /// <summary>
    /// Gives each splat a bucket key. It projects the center onto the camera direction, shifts by
    /// Range.x (min projection), scales by Range.y (1 / range) and clamps to 0..1. With min -2 and
    /// range 4, a projection of 1 gives (1+2)*0.25 = 0.75, and 0.75*65535 = 49151.25, which rounds
    /// to key 49151. It then atomically counts how many splats fall in each bucket.
    /// </summary>
    private const string KeyCountShaderHlsl = @"
cbuffer SortParams : register(b0)
{
    uint SplatCount;
    uint BucketCount;
    uint TextureWidth;
    uint Padding0;
    float4 CameraDirection;
    float4 Range;
};

StructuredBuffer<float4> Centers : register(t0);
RWStructuredBuffer<uint> Keys : register(u0);
RWStructuredBuffer<uint> Counts : register(u1);

[numthreads(256, 1, 1)]
void CS(uint3 globalId : SV_DispatchThreadID)
{
    uint i = globalId.x;
    if (i >= SplatCount)
    {
        return;
    }

    float3 center = Centers[i].xyz;
    float projected = (dot(center, CameraDirection.xyz) - Range.x) * Range.y;
    float normalized = clamp(projected, 0.0f, 1.0f);
    uint key = min((uint)round(normalized * (float)(BucketCount - 1u)), BucketCount - 1u);

    Keys[i] = key;

    uint ignored;
    InterlockedAdd(Counts[key], 1u, ignored);
}";

    /// <summary>
    /// Hillis–Steele inclusive scan over each block of 256 bucket counts: eight steps with offsets
    /// 1, 2, 4, …, 128. The barrier between the read and the write stops a thread from reading a
    /// neighbour's value that has already been updated. Subtracting the thread's own count makes
    /// the result exclusive: counts [3,0,2,1] scan to [3,3,5,6] and give offsets [0,3,3,5]. Thread
    /// 255 stores the block total.
    /// </summary>
    private const string PrefixBlocksShaderHlsl = @"
RWStructuredBuffer<uint> Counts : register(u0);
RWStructuredBuffer<uint> Offsets : register(u1);
RWStructuredBuffer<uint> BlockSums : register(u2);

groupshared uint ScanData[256];

[numthreads(256, 1, 1)]
void CS(
    uint3 localId : SV_GroupThreadID,
    uint3 groupId : SV_GroupID,
    uint3 globalId : SV_DispatchThreadID)
{
    uint localIndex = localId.x;
    uint globalIndex = globalId.x;
    uint value = Counts[globalIndex];

    ScanData[localIndex] = value;
    GroupMemoryBarrierWithGroupSync();

    [loop]
    for (uint offset = 1u; offset < 256u; offset <<= 1u)
    {
        uint addend = 0u;
        if (localIndex >= offset)
        {
            addend = ScanData[localIndex - offset];
        }

        GroupMemoryBarrierWithGroupSync();
        ScanData[localIndex] = ScanData[localIndex] + addend;
        GroupMemoryBarrierWithGroupSync();
    }

    Offsets[globalIndex] = ScanData[localIndex] - value;
    if (localIndex == 255u)
    {
        BlockSums[groupId.x] = ScanData[localIndex];
    }
}";

    /// <summary>
    /// Same scan run once over the 256 block totals, giving each block its exclusive starting
    /// offset across all buckets.
    /// </summary>
    private const string ScanBlockSumsShaderHlsl = @"
RWStructuredBuffer<uint> BlockSums : register(u0);
RWStructuredBuffer<uint> BlockOffsets : register(u1);

groupshared uint ScanData[256];

[numthreads(256, 1, 1)]
void CS(uint3 localId : SV_GroupThreadID)
{
    uint localIndex = localId.x;
    uint value = BlockSums[localIndex];

    ScanData[localIndex] = value;
    GroupMemoryBarrierWithGroupSync();

    [loop]
    for (uint offset = 1u; offset < 256u; offset <<= 1u)
    {
        uint addend = 0u;
        if (localIndex >= offset)
        {
            addend = ScanData[localIndex - offset];
        }

        GroupMemoryBarrierWithGroupSync();
        ScanData[localIndex] = ScanData[localIndex] + addend;
        GroupMemoryBarrierWithGroupSync();
    }

    BlockOffsets[localIndex] = ScanData[localIndex] - value;
}";

    /// <summary>
    /// Adds each block's base offset to its buckets' local offsets, giving global bucket start
    /// positions. It also copies them into Counts, which the scatter pass then uses as per-bucket
    /// write cursors.
    /// </summary>
    private const string AddBlockOffsetsShaderHlsl = @"
RWStructuredBuffer<uint> Counts : register(u0);
RWStructuredBuffer<uint> Offsets : register(u1);
RWStructuredBuffer<uint> BlockOffsets : register(u2);

[numthreads(256, 1, 1)]
void CS(
    uint3 groupId : SV_GroupID,
    uint3 globalId : SV_DispatchThreadID)
{
    uint i = globalId.x;
    uint offset = Offsets[i] + BlockOffsets[groupId.x];
    Offsets[i] = offset;
    Counts[i] = offset;
}";

    /// <summary>
    /// Places each splat. The atomic add on its bucket's cursor hands out the next free slot, so
    /// splats keep key order across buckets, but the order within one bucket depends on thread
    /// timing. With width 2048, slot 5000 goes to texel (904, 2).
    /// </summary>
    private const string ScatterShaderHlsl = @"
cbuffer SortParams : register(b0)
{
    uint SplatCount;
    uint BucketCount;
    uint TextureWidth;
    uint Padding0;
    float4 CameraDirection;
    float4 Range;
};

StructuredBuffer<uint> Keys : register(t0);
RWStructuredBuffer<uint> Counts : register(u0);
RWTexture2D<uint> SplatOrder : register(u5);

[numthreads(256, 1, 1)]
void CS(uint3 globalId : SV_DispatchThreadID)
{
    uint i = globalId.x;
    if (i >= SplatCount)
    {
        return;
    }

    uint key = Keys[i];
    uint dst;
    InterlockedAdd(Counts[key], 1u, dst);
    SplatOrder[uint2(dst % TextureWidth, dst / TextureWidth)] = i;
}";

    /// <summary>
    /// Handlers are neither stored nor invoked. The sorted order reaches consumers only through the
    /// texture written by the scatter pass.
    /// </summary>
    public event Action<uint[]>? OrderUpdated
    {
        add
        {
        }

        remove
        {
        }
    }

    /// <summary>
    /// Sorting is done by GPU dispatches from the calling thread, so StartLoop and StopLoop have
    /// nothing to manage.
    /// </summary>
    public bool IsMultithread => false;

    public GSplatGpuSorter()
    {
        this.graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();
    }

    /// <summary>
    /// centersPtr points to centersSize packed Vector3 positions spaced stride bytes apart. Throws
    /// before touching any state when the backend is neither WebGPU nor DirectX11.
    /// </summary>
    public void Init(nint centersPtr, uint stride, uint centersSize, uint bufferSize)
    {
        if (!this.IsSupportedBackend())
        {
            throw new NotSupportedException("GSplatGpuSorter requires the WebGPU or DirectX11 backend.");
        }

        // Calling Init again releases the previous GPU objects first, so buffers sized for an
        // older splat count are never reused.
        this.DestroyResources();

        // These casts throw OverflowException for values above int.MaxValue, instead of wrapping
        // into negative sizes or offsets.
        var centerCount = checked((int)centersSize);
        var centerStride = checked((int)stride);
        this.splatCount = centersSize;

        // The GPU buffer stores float4 per center so each element has the 16-byte stride used by
        // both shaders' Centers arrays. The w component is unused.
        var centers = new Vector4[centerCount];
        this.boundsMin = new Vector3(float.MaxValue);
        this.boundsMax = new Vector3(float.MinValue);

        for (var i = 0; i < centerCount; i++)
        {
            // Reads each center from unmanaged memory at i * stride. The offset math is int, so a
            // huge count times stride can overflow.
            var center = System.Runtime.InteropServices.Marshal.PtrToStructure<Vector3>(nint.Add(centersPtr, i * centerStride));
            // A NaN or infinite coordinate would corrupt the bounds and the projected range for
            // every splat. Such centers are moved to the origin and still included in the bounds.
            if (!float.IsFinite(center.X) || !float.IsFinite(center.Y) || !float.IsFinite(center.Z))
            {
                center = Vector3.Zero;
            }

            centers[i] = new Vector4(center.X, center.Y, center.Z, 0);
            Vector3.Min(ref this.boundsMin, ref center, out this.boundsMin);
            Vector3.Max(ref this.boundsMax, ref center, out this.boundsMax);
        }

        // Buffers must exist before CreateComputeResources, because the resource sets bind them.
        this.CreateBuffers(centers, bufferSize);
        this.CreateComputeResources();
        this.initialized = true;
        this.forceUpdate = true;
    }

    /// <summary>
    /// Before Init the texture and width are only stored, and CreateComputeResources builds the
    /// scatter pass from them later. After Init the scatter bindings are rebuilt right away for the
    /// new texture.
    /// </summary>
    public void SetOrderTexture(Texture splatOrderTexture, Size textureSize)
    {
        this.splatOrderTexture = splatOrderTexture;
        this.textureWidth = (uint)textureSize.Width;

        if (this.initialized)
        {
            this.CreateScatterResources();
        }
    }

    /// <summary>
    /// gsplatTransform and position are only used by ShouldUpdateCamera for change detection. Only
    /// the normalized direction goes into the sort keys.
    /// </summary>
    public void SetCamera(Matrix4x4 gsplatTransform, Vector3 position, Vector3 direction, bool forceUpdate = false)
    {
        this.gsplatTransform = gsplatTransform;
        this.cameraPosition = position;
        this.cameraDirection = direction;
        // Normalization makes the direction changes compared in ShouldUpdateCamera independent of
        // the vector's length. Key spacing does not depend on it, since the range scale is derived
        // from the same direction.
        this.cameraDirection.Normalize();
        // OR-ing keeps an earlier forced request pending until an Update actually sorts, even if
        // later calls pass false.
        this.forceUpdate |= forceUpdate;
    }

    public void StartLoop()
    {
    }

    public void StopLoop()
    {
    }

    /// <summary>
    /// Returns an already-completed task. The result is true only when a sort was recorded and
    /// submitted on this call.
    /// </summary>
    public Task<bool> Update()
    {
        // Without Init or an order texture there is nothing to bind. Without camera change the
        // previous order is still valid.
        if (!this.initialized || this.splatOrderTexture is null || !this.ShouldUpdateCamera())
        {
            return Task.FromResult(false);
        }

        var parameters = this.CreateSortParams();
        this.DispatchGpuSort(parameters);

        // The last-used state is saved only after dispatch, so skipped updates keep comparing
        // against the last sorted pose.
        this.lastCameraPosition = this.cameraPosition;
        this.lastCameraDirection = this.cameraDirection;
        this.lastGSplatTransform = this.gsplatTransform;
        this.forceUpdate = false;

        return Task.FromResult(true);
    }

    /// <summary>
    /// Also drops the order texture reference, so a later Init needs SetOrderTexture again before
    /// Update will sort.
    /// </summary>
    public void Destroy()
    {
        this.DestroyResources();
        this.splatOrderTexture = null;
        this.initialized = false;
        this.forceUpdate = false;
    }

    /// <summary>
    /// All buffers live in GPU memory with no CPU access. Centers are uploaded once at creation,
    /// and parameters travel through UpdateBufferData inside the command buffer.
    /// </summary>
    private void CreateBuffers(Vector4[] centers, uint bufferSize)
    {
        var centersDescription = new BufferDescription(
            (uint)(Unsafe.SizeOf<Vector4>() * centers.Length),
            BufferFlags.ShaderResource | BufferFlags.Structured,
            ResourceUsage.Default,
            ResourceCpuAccess.None,
            Unsafe.SizeOf<Vector4>());

        this.centersBuffer = this.graphicsContext.Factory.CreateBuffer<Vector4>(centers, ref centersDescription, "GSplatCenters");

        // Intermediate buffers are UAV-writable structured buffers. Keys also needs ShaderResource
        // because the scatter pass binds it read-only.
        var intermediateFlags = BufferFlags.UnorderedAccess | BufferFlags.ShaderResource | BufferFlags.Structured;

        // One key per splat, written by the key pass and read by the scatter pass.
        this.keysBuffer = this.CreateUIntBuffer(this.splatCount, intermediateFlags, "GSplatDepthKeys");
        // Counts is reused: first bucket histogram, then global bucket offsets, then scatter
        // cursors that end at each bucket's end position.
        this.countsBuffer = this.CreateUIntBuffer(BucketCount, intermediateFlags, "GSplatBucketCounts");
        this.offsetsBuffer = this.CreateUIntBuffer(BucketCount, intermediateFlags, "GSplatBucketOffsets");
        // One entry per 256-bucket block: totals from PrefixBlocks and their exclusive scan from
        // ScanBlockSums.
        this.blockSumsBuffer = this.CreateUIntBuffer(BlockCount, intermediateFlags, "GSplatBucketBlockSums");
        this.blockOffsetsBuffer = this.CreateUIntBuffer(BlockCount, intermediateFlags, "GSplatBucketBlockOffsets");

        // Constant buffer sized by SortParams, 48 bytes, matching the SortParams cbuffer and
        // Params struct the shaders read.
        var paramsDescription = new BufferDescription(
            (uint)Unsafe.SizeOf<SortParams>(),
            BufferFlags.ConstantBuffer,
            ResourceUsage.Default,
            ResourceCpuAccess.None,
            0);

        this.paramsBuffer = this.graphicsContext.Factory.CreateBuffer(ref paramsDescription, "GSplatSortParams");
    }

    private Buffer CreateUIntBuffer(uint elementCount, BufferFlags flags, string name)
    {
        var description = new BufferDescription(
            elementCount * sizeof(uint),
            flags,
            ResourceUsage.Default,
            ResourceCpuAccess.None,
            sizeof(uint));

        return this.graphicsContext.Factory.CreateBuffer(ref description, name);
    }

    /// <summary>
    /// Each layout's slot numbers and types mirror the matching shader's registers. In these
    /// shaders HLSL register uN pairs with WGSL binding 20 + N, tN with 60 + N, and b0 with binding
    /// 0. Resources are passed to CreateResourceSet in the same order as the layout elements.
    /// </summary>
    private void CreateComputeResources()
    {
        this.commandQueue = this.graphicsContext.Factory.CreateCommandQueue(CommandQueueType.Graphics);

        // Two read-write slots, u0 and u1: Counts and Offsets.
        this.resetLayout = this.CreateLayout(
            new LayoutElementDescription(0, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute),
            new LayoutElementDescription(1, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute));

        this.resetResourceSet = this.CreateResourceSet(
            this.resetLayout,
            this.countsBuffer!,
            this.offsetsBuffer!);

        this.resetPipeline = this.CreatePipeline(ResetShaderBytes, ResetShaderHlsl, this.resetLayout, "GSplatResetBuckets");

        // Constant b0, read-only t0 for centers, and read-write u0 and u1 for keys and counts.
        // Slot 0 repeats across types because each type has its own register space.
        this.keyCountLayout = this.CreateLayout(
            new LayoutElementDescription(0, ResourceType.ConstantBuffer, ShaderStages.Compute),
            new LayoutElementDescription(0, ResourceType.StructuredBuffer, ShaderStages.Compute),
            new LayoutElementDescription(0, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute),
            new LayoutElementDescription(1, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute));

        this.keyCountResourceSet = this.CreateResourceSet(
            this.keyCountLayout,
            this.paramsBuffer!,
            this.centersBuffer!,
            this.keysBuffer!,
            this.countsBuffer!);

        this.keyCountPipeline = this.CreatePipeline(KeyCountShaderBytes, KeyCountShaderHlsl, this.keyCountLayout, "GSplatKeyCount");

        // Counts, Offsets and BlockSums at u0 to u2, matching the PrefixBlocks shader.
        this.prefixBlocksLayout = this.CreateLayout(
            new LayoutElementDescription(0, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute),
            new LayoutElementDescription(1, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute),
            new LayoutElementDescription(2, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute));

        this.prefixBlocksResourceSet = this.CreateResourceSet(
            this.prefixBlocksLayout,
            this.countsBuffer!,
            this.offsetsBuffer!,
            this.blockSumsBuffer!);

        this.prefixBlocksPipeline = this.CreatePipeline(PrefixBlocksShaderBytes, PrefixBlocksShaderHlsl, this.prefixBlocksLayout, "GSplatPrefixBlocks");

        this.scanBlockSumsLayout = this.CreateLayout(
            new LayoutElementDescription(0, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute),
            new LayoutElementDescription(1, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute));

        this.scanBlockSumsResourceSet = this.CreateResourceSet(
            this.scanBlockSumsLayout,
            this.blockSumsBuffer!,
            this.blockOffsetsBuffer!);

        this.scanBlockSumsPipeline = this.CreatePipeline(ScanBlockSumsShaderBytes, ScanBlockSumsShaderHlsl, this.scanBlockSumsLayout, "GSplatScanBlockSums");

        this.addBlockOffsetsLayout = this.CreateLayout(
            new LayoutElementDescription(0, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute),
            new LayoutElementDescription(1, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute),
            new LayoutElementDescription(2, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute));

        this.addBlockOffsetsResourceSet = this.CreateResourceSet(
            this.addBlockOffsetsLayout,
            this.countsBuffer!,
            this.offsetsBuffer!,
            this.blockOffsetsBuffer!);

        this.addBlockOffsetsPipeline = this.CreatePipeline(AddBlockOffsetsShaderBytes, AddBlockOffsetsShaderHlsl, this.addBlockOffsetsLayout, "GSplatAddBlockOffsets");

        // Builds the scatter pass now if an order texture was attached before Init. Otherwise
        // SetOrderTexture builds it later.
        this.CreateScatterResources();
    }

    /// <summary>
    /// Needs both the texture and the parameter buffer. It can run before Init (no buffers yet) or
    /// after Destroy, and then it does nothing.
    /// </summary>
    private void CreateScatterResources()
    {
        if (this.splatOrderTexture is null || this.paramsBuffer is null)
        {
            return;
        }

        // Releases scatter objects bound to a previous texture. This runs before the new ones are
        // assigned, so repeated SetOrderTexture calls do not pile up objects.
        this.scatterResourceSet?.Dispose();
        this.scatterLayout?.Dispose();
        this.scatterPipeline?.Dispose();

        // The texture sits in read-write slot 5, matching HLSL u5 and WGSL binding 25.
        this.scatterLayout = this.CreateLayout(
            new LayoutElementDescription(0, ResourceType.ConstantBuffer, ShaderStages.Compute),
            new LayoutElementDescription(0, ResourceType.StructuredBuffer, ShaderStages.Compute),
            new LayoutElementDescription(0, ResourceType.StructuredBufferReadWrite, ShaderStages.Compute),
            new LayoutElementDescription(5, ResourceType.TextureReadWrite, ShaderStages.Compute));

        this.scatterResourceSet = this.CreateResourceSet(
            this.scatterLayout,
            this.paramsBuffer,
            this.keysBuffer!,
            this.countsBuffer!,
            this.splatOrderTexture);

        this.scatterPipeline = this.CreatePipeline(ScatterShaderBytes, ScatterShaderHlsl, this.scatterLayout, "GSplatScatterOrderTexture");
    }

    private ResourceLayout CreateLayout(params LayoutElementDescription[] elements)
    {
        var layoutDescription = new ResourceLayoutDescription(elements);
        return this.graphicsContext.Factory.CreateResourceLayout(ref layoutDescription);
    }

    private ResourceSet CreateResourceSet(ResourceLayout layout, params GraphicsResource[] resources)
    {
        var resourceSetDescription = new ResourceSetDescription(layout, resources);
        return this.graphicsContext.Factory.CreateResourceSet(ref resourceSetDescription);
    }

    /// <summary>
    /// Returns a compute pipeline whose thread group size matches the shaders' 256 threads, named
    /// for debugging.
    /// </summary>
    private ComputePipelineState CreatePipeline(byte[] wgslShaderBytes, string hlslShaderSource, ResourceLayout layout, string name)
    {
        var entryPoint = "main";
        var shaderBytes = wgslShaderBytes;

        // DirectX11 uses the HLSL text compiled at runtime with entry point CS at feature level
        // 11_0. A compile error throws with the pass name and line. WebGPU uses the WGSL bytes
        // with entry point main.
        if (this.graphicsContext.BackendType == GraphicsBackend.DirectX11)
        {
            entryPoint = "CS";

            var parameters = CompilerParameters.Default;
            parameters.Profile = GraphicsProfile.Level_11_0;

            var result = this.graphicsContext.ShaderCompile(hlslShaderSource, entryPoint, ShaderStages.Compute, parameters);
            if (result.HasErrors)
            {
                throw new InvalidOperationException($"Error compiling {name}: {result.Message} (line {result.ErrorLine}).");
            }

            shaderBytes = result.ByteCode;
        }

        // The shader object is created from either the WGSL bytes or the compiled HLSL bytecode;
        // the description does not record which language it came from.
        var shaderDescription = new ShaderDescription(ShaderStages.Compute, entryPoint, shaderBytes);
        var shader = this.graphicsContext.Factory.CreateShader(ref shaderDescription);
        shader.Name = $"{name}Shader";

        // The pipeline has a single resource layout, so each pass binds exactly one resource set.
        var pipelineDescription = new ComputePipelineDescription
        {
            shaderDescription = new ComputeShaderStateDescription
            {
                ComputeShader = shader,
            },
            ResourceLayouts = [layout],
            ThreadGroupSizeX = GroupSize,
            ThreadGroupSizeY = 1,
            ThreadGroupSizeZ = 1,
        };

        var pipeline = this.graphicsContext.Factory.CreateComputePipeline(ref pipelineDescription);
        pipeline.Name = name;

        return pipeline;
    }

    private bool IsSupportedBackend() =>
        this.graphicsContext.BackendType == GraphicsBackend.WebGPU ||
        this.graphicsContext.BackendType == GraphicsBackend.DirectX11;

    /// <summary>
    /// Projects all eight corners of the bounds box onto the camera direction. The smallest and
    /// largest results bracket every center's projection, so normalized keys stay within 0..1
    /// before clamping.
    /// </summary>
    private SortParams CreateSortParams()
    {
        double min = double.MaxValue;
        double max = double.MinValue;

        // Bit 0 of i picks X, bit 1 picks Y, bit 2 picks Z: i = 5 (binary 101) is (max X, min Y,
        // max Z). The math is in double to keep precision when coordinates are large.
        for (var i = 0; i < 8; i++)
        {
            var x = (i & 1) == 0 ? this.boundsMin.X : this.boundsMax.X;
            var y = (i & 2) == 0 ? this.boundsMin.Y : this.boundsMax.Y;
            var z = (i & 4) == 0 ? this.boundsMin.Z : this.boundsMax.Z;
            var projected = (double)x * this.cameraDirection.X + (double)y * this.cameraDirection.Y + (double)z * this.cameraDirection.Z;
            min = Math.Min(min, projected);
            max = Math.Max(max, projected);
        }

        // Range of projected depths. When it is 1e-6 or less (all centers at one depth), the scale
        // becomes 0 and every splat gets key 0.
        var range = max - min;

        // Counts fills the first four uints of the cbuffer: splat count, bucket count, texture
        // width and padding. Range.x is the minimum projection and Range.y the reciprocal of the
        // range, which the key shader uses to map depth into 0..1.
        return new SortParams
        {
            Counts = new UInt4(this.splatCount, BucketCount, this.textureWidth, 0),
            CameraDirection = new Vector4(this.cameraDirection, 0),
            Range = new Vector4(
                float.IsFinite((float)min) ? (float)min : 0,
                range > 0.000001 ? (float)(1.0 / range) : 0,
                0,
                0),
        };
    }

    /// <summary>
    /// Records all passes into one command buffer in dependency order. Each pass reads what the
    /// previous one wrote, so reordering them breaks the sort.
    /// </summary>
    private void DispatchGpuSort(SortParams parameters)
    {
        var commandBuffer = this.commandQueue!.CommandBuffer();
        commandBuffer.Begin();
        // The parameter upload is recorded ahead of the dispatches that read it, so the key and
        // scatter passes see the new direction and range.
        commandBuffer.UpdateBufferData(this.paramsBuffer!, ref parameters);

        commandBuffer.SetComputePipelineState(this.resetPipeline!);
        commandBuffer.SetResourceSet(this.resetResourceSet!);
        // 256 groups of 256 threads give one thread per bucket, clearing all 65536 counts and
        // offsets.
        commandBuffer.Dispatch(BlockCount, 1, 1);

        commandBuffer.SetComputePipelineState(this.keyCountPipeline!);
        commandBuffer.SetResourceSet(this.keyCountResourceSet!);
        // Thread count follows the splat count. Threads past the last splat return at the shaders'
        // SplatCount check.
        commandBuffer.Dispatch1D(this.splatCount, GroupSize);

        commandBuffer.SetComputePipelineState(this.prefixBlocksPipeline!);
        commandBuffer.SetResourceSet(this.prefixBlocksResourceSet!);
        // One group per 256-bucket block. Each group scans its block and writes one block total.
        commandBuffer.Dispatch(BlockCount, 1, 1);

        commandBuffer.SetComputePipelineState(this.scanBlockSumsPipeline!);
        commandBuffer.SetResourceSet(this.scanBlockSumsResourceSet!);
        // A single group of 256 threads scans all 256 block totals.
        commandBuffer.Dispatch(1, 1, 1);

        commandBuffer.SetComputePipelineState(this.addBlockOffsetsPipeline!);
        commandBuffer.SetResourceSet(this.addBlockOffsetsResourceSet!);
        // Turns block-local offsets into global ones and loads them into Counts as write cursors.
        commandBuffer.Dispatch(BlockCount, 1, 1);

        commandBuffer.SetComputePipelineState(this.scatterPipeline!);
        commandBuffer.SetResourceSet(this.scatterResourceSet!);
        // Runs last because it needs both the per-splat keys and the finished cursors.
        commandBuffer.Dispatch1D(this.splatCount, GroupSize);

        commandBuffer.End();
        commandBuffer.Commit();
        // Submission is not waited on here. The order texture changes once the GPU runs these
        // passes.
        this.commandQueue.Submit();
    }

    /// <summary>
    /// Any position or direction component moving by more than 0.001, or any change to the
    /// transform, triggers a new sort. Smaller changes keep the existing order.
    /// </summary>
    private bool ShouldUpdateCamera()
    {
        if (this.forceUpdate)
        {
            return true;
        }

        var position = this.cameraPosition - this.lastCameraPosition;
        var direction = this.cameraDirection - this.lastCameraDirection;

        // Components are checked one by one, so a change of 0.0009 on every axis does not trigger
        // a sort.
        return Math.Abs(position.X) > 0.001f
            || Math.Abs(position.Y) > 0.001f
            || Math.Abs(position.Z) > 0.001f
            || Math.Abs(direction.X) > 0.001f
            || Math.Abs(direction.Y) > 0.001f
            || Math.Abs(direction.Z) > 0.001f
            || !this.gsplatTransform.Equals(this.lastGSplatTransform);
    }

    /// <summary>
    /// Dispose calls run resource sets first, then pipelines, layouts, buffers and finally the
    /// command queue. Null-conditional calls make this a no-op on a fresh instance.
    /// </summary>
    private void DestroyResources()
    {
        this.scatterResourceSet?.Dispose();
        this.addBlockOffsetsResourceSet?.Dispose();
        this.scanBlockSumsResourceSet?.Dispose();
        this.prefixBlocksResourceSet?.Dispose();
        this.keyCountResourceSet?.Dispose();
        this.resetResourceSet?.Dispose();

        this.scatterPipeline?.Dispose();
        this.addBlockOffsetsPipeline?.Dispose();
        this.scanBlockSumsPipeline?.Dispose();
        this.prefixBlocksPipeline?.Dispose();
        this.keyCountPipeline?.Dispose();
        this.resetPipeline?.Dispose();

        this.scatterLayout?.Dispose();
        this.addBlockOffsetsLayout?.Dispose();
        this.scanBlockSumsLayout?.Dispose();
        this.prefixBlocksLayout?.Dispose();
        this.keyCountLayout?.Dispose();
        this.resetLayout?.Dispose();

        this.blockOffsetsBuffer?.Dispose();
        this.blockSumsBuffer?.Dispose();
        this.offsetsBuffer?.Dispose();
        this.countsBuffer?.Dispose();
        this.keysBuffer?.Dispose();
        this.centersBuffer?.Dispose();
        this.paramsBuffer?.Dispose();
        this.commandQueue?.Dispose();

        // Nulling the fields stops a second DestroyResources call from disposing the same objects
        // again.
        this.scatterResourceSet = null;
        this.addBlockOffsetsResourceSet = null;
        this.scanBlockSumsResourceSet = null;
        this.prefixBlocksResourceSet = null;
        this.keyCountResourceSet = null;
        this.resetResourceSet = null;
        this.scatterPipeline = null;
        this.addBlockOffsetsPipeline = null;
        this.scanBlockSumsPipeline = null;
        this.prefixBlocksPipeline = null;
        this.keyCountPipeline = null;
        this.resetPipeline = null;
        this.scatterLayout = null;
        this.addBlockOffsetsLayout = null;
        this.scanBlockSumsLayout = null;
        this.prefixBlocksLayout = null;
        this.keyCountLayout = null;
        this.resetLayout = null;
        this.blockOffsetsBuffer = null;
        this.blockSumsBuffer = null;
        this.offsetsBuffer = null;
        this.countsBuffer = null;
        this.keysBuffer = null;
        this.centersBuffer = null;
        this.paramsBuffer = null;
        this.commandQueue = null;
    }

    /// <summary>
    /// CPU mirror of the shaders' parameter block: UInt4 for the four uints, then the camera
    /// direction and range as float4s, 48 bytes with no extra padding.
    /// </summary>
    private struct SortParams
    {
        public UInt4 Counts;
        public Vector4 CameraDirection;
        public Vector4 Range;
    }

    /// <summary>
    /// WGSL version of the reset pass. Counts is declared atomic here because the same buffer is
    /// used atomically in later passes, so it is cleared with atomicStore.
    /// </summary>
    private const string ResetShader = @"
struct AtomicUintBuffer {
    member: array<atomic<u32>>,
}

struct UintBuffer {
    member: array<u32>,
}

@group(0) @binding(20)
var<storage, read_write> Counts: AtomicUintBuffer;

@group(0) @binding(21)
var<storage, read_write> Offsets: UintBuffer;

@compute @workgroup_size(256, 1, 1)
fn main(@builtin(global_invocation_id) globalId: vec3<u32>) {
    let i = globalId.x;
    if (i >= 65536u) {
        return;
    }

    atomicStore(&Counts.member[i], 0u);
    Offsets.member[i] = 0u;
}";

    /// <summary>
    /// WGSL version of the key pass. It has the same projection, clamp and rounding as the HLSL
    /// one, and atomicAdd counts splats per bucket.
    /// </summary>
    private const string KeyCountShader = @"
struct Params {
    splatCount: u32,
    bucketCount: u32,
    textureWidth: u32,
    _pad0: u32,
    cameraDirection: vec4<f32>,
    range: vec4<f32>,
}

struct CenterBuffer {
    member: array<vec4<f32>>,
}

struct UintBuffer {
    member: array<u32>,
}

struct AtomicUintBuffer {
    member: array<atomic<u32>>,
}

@group(0) @binding(0)
var<uniform> ParamsBuffer: Params;

@group(0) @binding(60)
var<storage> Centers: CenterBuffer;

@group(0) @binding(20)
var<storage, read_write> Keys: UintBuffer;

@group(0) @binding(21)
var<storage, read_write> Counts: AtomicUintBuffer;

@compute @workgroup_size(256, 1, 1)
fn main(@builtin(global_invocation_id) globalId: vec3<u32>) {
    let i = globalId.x;
    if (i >= ParamsBuffer.splatCount) {
        return;
    }

    let center = Centers.member[i].xyz;
    let projected = (dot(center, ParamsBuffer.cameraDirection.xyz) - ParamsBuffer.range.x) * ParamsBuffer.range.y;
    let normalized = clamp(projected, 0.0, 1.0);
    let key = min(u32(round(normalized * f32(ParamsBuffer.bucketCount - 1u))), ParamsBuffer.bucketCount - 1u);

    Keys.member[i] = key;
    atomicAdd(&Counts.member[key], 1u);
}";

    /// <summary>
    /// WGSL version of the block scan. Counts is read through atomicLoad because the buffer is
    /// typed atomic, and workgroupBarrier plays the role of GroupMemoryBarrierWithGroupSync.
    /// </summary>
    private const string PrefixBlocksShader = @"
struct AtomicUintBuffer {
    member: array<atomic<u32>>,
}

struct UintBuffer {
    member: array<u32>,
}

var<workgroup> ScanData: array<u32, 256>;

@group(0) @binding(20)
var<storage, read_write> Counts: AtomicUintBuffer;

@group(0) @binding(21)
var<storage, read_write> Offsets: UintBuffer;

@group(0) @binding(22)
var<storage, read_write> BlockSums: UintBuffer;

@compute @workgroup_size(256, 1, 1)
fn main(
    @builtin(local_invocation_id) localId: vec3<u32>,
    @builtin(workgroup_id) workgroupId: vec3<u32>,
    @builtin(global_invocation_id) globalId: vec3<u32>) {
    let localIndex = localId.x;
    let globalIndex = globalId.x;
    let value = atomicLoad(&Counts.member[globalIndex]);

    ScanData[localIndex] = value;
    workgroupBarrier();

    var offset = 1u;
    loop {
        if (offset >= 256u) {
            break;
        }

        var addend = 0u;
        if (localIndex >= offset) {
            addend = ScanData[localIndex - offset];
        }

        workgroupBarrier();
        ScanData[localIndex] = ScanData[localIndex] + addend;
        workgroupBarrier();

        offset = offset << 1u;
    }

    Offsets.member[globalIndex] = ScanData[localIndex] - value;
    if (localIndex == 255u) {
        BlockSums.member[workgroupId.x] = ScanData[localIndex];
    }
}";

    /// <summary>
    /// WGSL version of the single-group scan over the 256 block totals.
    /// </summary>
    private const string ScanBlockSumsShader = @"
struct UintBuffer {
    member: array<u32>,
}

var<workgroup> ScanData: array<u32, 256>;

@group(0) @binding(20)
var<storage, read_write> BlockSums: UintBuffer;

@group(0) @binding(21)
var<storage, read_write> BlockOffsets: UintBuffer;

@compute @workgroup_size(256, 1, 1)
fn main(@builtin(local_invocation_id) localId: vec3<u32>) {
    let localIndex = localId.x;
    let value = BlockSums.member[localIndex];

    ScanData[localIndex] = value;
    workgroupBarrier();

    var offset = 1u;
    loop {
        if (offset >= 256u) {
            break;
        }

        var addend = 0u;
        if (localIndex >= offset) {
            addend = ScanData[localIndex - offset];
        }

        workgroupBarrier();
        ScanData[localIndex] = ScanData[localIndex] + addend;
        workgroupBarrier();

        offset = offset << 1u;
    }

    BlockOffsets.member[localIndex] = ScanData[localIndex] - value;
}";

    /// <summary>
    /// WGSL version of the offset pass. atomicStore writes the global offsets into Counts so the
    /// scatter pass can atomically advance them.
    /// </summary>
    private const string AddBlockOffsetsShader = @"
struct AtomicUintBuffer {
    member: array<atomic<u32>>,
}

struct UintBuffer {
    member: array<u32>,
}

@group(0) @binding(20)
var<storage, read_write> Counts: AtomicUintBuffer;

@group(0) @binding(21)
var<storage, read_write> Offsets: UintBuffer;

@group(0) @binding(22)
var<storage, read_write> BlockOffsets: UintBuffer;

@compute @workgroup_size(256, 1, 1)
fn main(
    @builtin(workgroup_id) workgroupId: vec3<u32>,
    @builtin(global_invocation_id) globalId: vec3<u32>) {
    let i = globalId.x;
    let offset = Offsets.member[i] + BlockOffsets.member[workgroupId.x];
    Offsets.member[i] = offset;
    atomicStore(&Counts.member[i], offset);
}";

    /// <summary>
    /// WGSL version of the scatter pass. atomicAdd returns the old cursor as the destination slot,
    /// and the splat index is stored in the texture's red channel as r32uint.
    /// </summary>
    private const string ScatterShader = @"
struct Params {
    splatCount: u32,
    bucketCount: u32,
    textureWidth: u32,
    _pad0: u32,
    cameraDirection: vec4<f32>,
    range: vec4<f32>,
}

struct UintBuffer {
    member: array<u32>,
}

struct AtomicUintBuffer {
    member: array<atomic<u32>>,
}

@group(0) @binding(0)
var<uniform> ParamsBuffer: Params;

@group(0) @binding(60)
var<storage> Keys: UintBuffer;

@group(0) @binding(20)
var<storage, read_write> Counts: AtomicUintBuffer;

@group(0) @binding(25)
var SplatOrder: texture_storage_2d<r32uint, write>;

@compute @workgroup_size(256, 1, 1)
fn main(@builtin(global_invocation_id) globalId: vec3<u32>) {
    let i = globalId.x;
    if (i >= ParamsBuffer.splatCount) {
        return;
    }

    let key = Keys.member[i];
    let dst = atomicAdd(&Counts.member[key], 1u);
    let coord = vec2<i32>(i32(dst % ParamsBuffer.textureWidth), i32(dst / ParamsBuffer.textureWidth));
    textureStore(SplatOrder, coord, vec4<u32>(i, 0u, 0u, 0u));
}";
}
