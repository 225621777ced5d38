/*
 * Finds the point under the cursor, or under the screen centre, each frame. A compute shader runs
 * over a square brush of pixels around that spot, and the results are read back on the CPU. Draw
 * picks the target pixel, UpdateBrushPosition fills the shader parameters and point buffers from
 * the progressive draw context, and ExecuteMouseRaycast dispatches, copies to a staging buffer,
 * waits and keeps the entry with the lowest heuristic value. That point's position and transform
 * back Position, WorldPosition and WorldTransform. GetBestRaycastWorldPosition compares that
 * result with the Gaussian splat cursor position and an IFC physics raycast, keeping the one
 * nearest the camera.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Evergine.Common.Graphics;
using Evergine.Common.Input.Mouse;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Managers;
using Evergine.Framework.Physics3D;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Features.ProgressiveRendering;
using Buffer = Evergine.Common.Graphics.Buffer;
using Point = Evergine.Mathematics.Point;

namespace Typhoon.Features.PointSelection;

/// <summary>
/// Draw runs in the render loop, but its raycast work is submitted on its own compute queue and
/// waited on, so the results are already read back when Draw returns.
/// </summary>
internal class RaycastSolver : Drawable3D
{
    /// <summary>
    /// Side length in pixels of the square brush around the target pixel; 32 gives 32x32 = 1024
    /// PixelInfo entries in both buffers and in the CPU search.
    /// </summary>
    private const uint BrushDimensions = 32;

    #region Public properties

    public Vector3 Position => this.selector3DPosition;

    /// <summary>
    /// Position is in the chosen point's local space; the transform fetched for that point maps it
    /// to world space.
    /// </summary>
    public Vector3 WorldPosition => Vector3.Transform(this.selector3DPosition, this.transformMatrix);

    public Matrix4x4 WorldTransform => this.transformMatrix;

    public bool ApplySmoothing { private get; set; }

    public bool RaycastOnMousePosition
    {
        get { return this.raycastOnMousePosition; }
        set
        {
            this.raycastOnMousePosition = value;
            // Keeps the Gaussian splat scenes in step, switching depth encoding at the cursor
            // pixel on or off for each of them.
            SetGaussianRaycast(value);
        }
    }

    #endregion

    #region Private properties

    [BindSceneManager(isExactType: false)]
    private PointDataManager pointDataManager = null!;

    [BindSceneManager(isExactType: false)]
    private PhysicManager3D physicManager = null!;

    [BindService]
    private GraphicsContext graphicsContext = null!;

    [BindService]
    private GraphicsPresenter graphicsPresenter = null!;

    [BindService]
    private AssetsService assetsService = null!;

    [BindSceneManager(isExactType: false)]
    private SceneEntitiesManager entityManager = null!;

    [BindComponent(source: BindComponentSource.Scene, tag: "MainCamera")]
    private Camera3D camera = null!;

    private CommandQueue commandQueue = null!;
    private Vector3 selector3DPosition;
    private Vector3 lastPosition;

    /// <summary>
    /// The matrix to transform the point to world space
    /// </summary>
    private Matrix4x4 transformMatrix = Matrix4x4.Identity;

    /// <summary>
    /// the last know mouse cursor position
    /// </summary>
    private Point currentCursorPixel;

    /// <summary>
    /// Resources for raycasting on the point cloud
    /// </summary>
    private Typhoon.Effects.Selection.MouseOnPointCloud mouseInPointCloud = null!;
    /// <summary>
    /// Shader output with one PixelInfo per brush pixel; it has no CPU access, so results reach the
    /// CPU through the staging buffer below.
    /// </summary>
    private Buffer pointPosInPixel = null!;
    private Buffer mouse3DStaggingBuffer = null!;
    private bool raycastOnMousePosition = true;

    #endregion

    public override void Draw(Evergine.Framework.Graphics.DrawContext drawContext)
    {
        // With no point cloud there is nothing to raycast, and Position keeps its previous value.
        if (this.entityManager.PointCloudCount == 0)
        {
            return;
        }

        // setup gpu resources to raycast
        CommandBuffer commandBuffer = this.commandQueue.CommandBuffer();
        commandBuffer.Begin();

        // update mouse position in pixels
        if (this.RaycastOnMousePosition)
        {
            MouseDispatcher mouse = this.graphicsPresenter.FocusedDisplay?.MouseDispatcher!;
            // The position is only taken when the mouse moved, so the last pixel is kept while the
            // mouse is still.
            if (mouse.PositionDelta != Point.Zero)
            {
                this.currentCursorPixel = mouse.Position;
            }
        }
        else
        {
            // With mouse raycasting off, the brush is centred on the focused display; for example,
            // a 1920x1080 display gives pixel (960,540).
            this.currentCursorPixel = new Point((int)(this.graphicsPresenter.FocusedDisplay!.Width / 2), (int)(this.graphicsPresenter.FocusedDisplay!.Height / 2));
        }

        // set all info needed to execute the shader
        this.UpdateBrushPosition(drawContext);

        // execute gpu operation
        this.ExecuteMouseRaycast(ref commandBuffer);

        // ExecuteMouseRaycast replaced commandBuffer by ref, so this ends and submits the fresh
        // buffer it began, not the one begun above.
        commandBuffer.End();
        commandBuffer.Commit();

        // execute cmd queue
        this.commandQueue.Submit();
        this.commandQueue.WaitIdle();
    }

    /// <summary>
    /// Get the position of the closes point both from the point cloud and the gaussian splat
    /// </summary>
    /// <returns>the position in world space coordinates of the point</returns>
    public Vector3 GetBestRaycastWorldPosition()
    {
        // Squared distances keep the same ordering as real distances, so candidates can be
        // compared without a square root.
        var minDist = float.MaxValue;
        // If no source is present, the previous result is returned.
        Vector3 worldPos = this.lastPosition;

        // get the closest point from the point cloud
        if (this.entityManager.IsThereAnyPointCloud)
        {
            minDist = Vector3.DistanceSquared(this.camera.Position, this.WorldPosition);
            worldPos = this.WorldPosition;
        }

        // get the closest point from the gaussian splat
        if (this.entityManager.IsThereAnyGaussianSplat)
        {
            // Only the first splat entity is considered.
            var entity = this.entityManager.GetGaussianSplatsEntities().First();
            var scene = entity.FindComponent<Evergine.GaussianSplatting.GSplatMesh>()!.GSplatScene!;
            var distToWorldPos = Vector3.DistanceSquared(this.camera.Position, scene.OnCursorWorldPosition);
            if (distToWorldPos < minDist)
            {
                minDist = distToWorldPos;
                worldPos = scene.OnCursorWorldPosition;
            }
        }

        // get the closest point from the IFC model
        if (this.entityManager.IsThereAnyIFCModel)
        {
            // IFC geometry is hit with a physics ray cast from the current mouse position through
            // the camera, up to its far plane.
            var mousePoint = (this.graphicsPresenter.FocusedDisplay?.MouseDispatcher.Position)!.Value;
            var position = new Vector2(mousePoint.X, mousePoint.Y);
            Ray ray = default;
            this.camera.CalculateRay(ref position, ref ray);
            HitResult3D result = physicManager.RayCast(ref ray, this.camera.FarPlane, CollisionCategory3D.All);
            if (result.Succeeded)
            {
                float distanceToWorldPos = Vector3.DistanceSquared(this.camera.Position, result.Point);
                if (distanceToWorldPos < minDist)
                {
                    // minDist needs no update here because this is the last candidate compared.
                    worldPos = result.Point;
                }
            }
        }

        this.lastPosition = worldPos;
        return worldPos;
    }

    public void SetGaussianRaycast(bool enabled)
    {
        // entityManager is filled in by scene binding, so it may still be null; an empty sequence
        // is used then.
        var gaussianSplatsEntities = this.entityManager?.GetGaussianSplatsEntities() ?? Enumerable.Empty<Evergine.Framework.Entity>();
        foreach (var entity in gaussianSplatsEntities ?? [])
        {
            var splatScene = entity.FindComponent<Evergine.GaussianSplatting.GSplatMesh>()!.GSplatScene!;
            if (splatScene is { })
            {
                splatScene.EncodeDepthInCursorPixel = enabled;
            }
        }
    }

    private void UpdateBrushPosition(DrawContext drawContext)
    {
        // The mouse operation needs to have access to the point buffers
        var currentContext = drawContext as ProgressiveDrawContext;
        // The shader reads this frame's reprojection buffer and the point buffers that the context
        // binds.
        this.mouseInPointCloud.CurrentFrameReprojectBuffer = currentContext.CurrentReprojectBuffer;
        currentContext.BindPointBuffers(this.mouseInPointCloud);

        // set where and how does the brush information is stored
        this.mouseInPointCloud.Output = this.pointPosInPixel;
        this.mouseInPointCloud.ParamsBuffer_Pixel = new((uint)this.currentCursorPixel.X, (uint)this.currentCursorPixel.Y);
        // Top-left pixel of the brush is the cursor minus half the brush; for example, cursor
        // (100,50) gives (84,34).
        this.mouseInPointCloud.ParamsBuffer_OffsetPixel = new((uint)(this.currentCursorPixel.X - BrushDimensions / 2), (uint)(this.currentCursorPixel.Y - BrushDimensions / 2));
        // ApplySmoothing picks the larger of the two distance multipliers passed to the shader.
        this.mouseInPointCloud.ParamsBuffer_DistanceMultiplier = (uint)(this.ApplySmoothing ? 10000000 : 10000);
        this.mouseInPointCloud.ParamsBuffer_NumYThreads = BrushDimensions;
        this.mouseInPointCloud.ParamsBuffer_WindowSize = new(currentContext.Camera.Display.Width, currentContext.Camera.Display.Height);
        this.mouseInPointCloud.ParamsBuffer_PreviousPos = this.selector3DPosition;
    }

    private unsafe void ExecuteMouseRaycast(ref CommandBuffer commandBuffer)
    {
        // operate
        commandBuffer.BeginDebugMarker("MouseRaycast");
        // One thread per brush pixel, 32x32 threads in 8x8 groups, which makes a 4x4 grid of
        // groups.
        this.mouseInPointCloud.Run2D(commandBuffer, BrushDimensions, BrushDimensions, 8, 8);

        // copy results from buffer to cpu buffer
        commandBuffer.CopyBufferDataTo(this.pointPosInPixel, this.mouse3DStaggingBuffer, (uint)(Unsafe.SizeOf<Typhoon.Effects.Selection.PixelInfo>() * (int)BrushDimensions * (int)BrushDimensions));

        // run the recorded work and wait for it before reading the staging buffer
        commandBuffer.EndDebugMarker();
        // The copy into the staging buffer must finish before it is mapped, so the recorded work
        // is submitted and waited on here.
        commandBuffer.End();
        commandBuffer.Commit();
        this.commandQueue.Submit();
        this.commandQueue.WaitIdle();

        // continue recording on a fresh command buffer for the caller
        commandBuffer = this.commandQueue.CommandBuffer();
        // The marker is reopened on the new buffer so that the EndDebugMarker below and the
        // caller's End stay balanced.
        commandBuffer.Begin();
        commandBuffer.BeginDebugMarker("MouseRaycast");

        // get results in the CPU
        var buffer = (Typhoon.Effects.Selection.PixelInfo*)this.graphicsContext.MapMemory(this.mouse3DStaggingBuffer).Data;

        // Linear search for the lowest HeuVal; strict less-than keeps the first of equal entries.
        // If no entry is below uint.MaxValue, Position keeps its old value and the transform is
        // fetched for point id 0.
        uint minSoFar = uint.MaxValue;
        var pointId = 0u;
        for (int i = 0; i < BrushDimensions * BrushDimensions; i++)
        {
            if (buffer[i].HeuVal < minSoFar)
            {
                minSoFar = buffer[i].HeuVal;
                this.selector3DPosition = buffer[i].Pos3D;
                pointId = buffer[i].PointId;
            }
        }
        // The transform follows the chosen point, so WorldPosition and WorldTransform always refer
        // to the same point as Position.
        this.transformMatrix = this.pointDataManager.GetTransformForPoint(pointId);

        // Memory is unmapped only after all 1024 entries have been read.
        this.graphicsContext.UnmapMemory(this.mouse3DStaggingBuffer);
        commandBuffer.EndDebugMarker();
    }

    private void LoadEffects()
    {
        // load mouse effect
        Effect mouseShaderEffect = this.assetsService.Load<Effect>(EvergineContent.Effects.Selection.MouseOnPointCloud);
        this.mouseInPointCloud = new Typhoon.Effects.Selection.MouseOnPointCloud(mouseShaderEffect);
    }

    private void CreateBuffers()
    {
        // Both buffers use the same size, sizeof(PixelInfo) times 1024, matching the byte count
        // copied in ExecuteMouseRaycast.
        uint bufferSize = (uint)(Unsafe.SizeOf<Typhoon.Effects.Selection.PixelInfo>() * (int)BrushDimensions * (int)BrushDimensions);
        // Allocate gpu buffer to place the raycast info
        var buffDesc = new BufferDescription
        {
            SizeInBytes = bufferSize,
            StructureByteStride = Unsafe.SizeOf<Typhoon.Effects.Selection.PixelInfo>(),
            Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess,
            Usage = ResourceUsage.Default,
            CpuAccess = ResourceCpuAccess.None,
        };
        this.pointPosInPixel = this.graphicsContext.Factory.CreateBuffer(ref buffDesc, "Mouse3DPos"!);

        // create stagging buffer to copy the results to CPU
        buffDesc = new()
        {
            SizeInBytes = bufferSize,
            StructureByteStride = 0,
            Flags = BufferFlags.None,
            Usage = ResourceUsage.Staging,
            CpuAccess = ResourceCpuAccess.Read
        };
        // The staging buffer is CPU-readable and is only written by the copy from the GPU buffer.
        this.mouse3DStaggingBuffer = this.graphicsContext.Factory.CreateBuffer(ref buffDesc, "Mouse3DPosStaggingBuffer"!);
    }

    protected override bool OnAttached()
    {
        bool attached = base.OnAttached();
        // The component starts disabled, so Draw does nothing until IsEnabled is set to true.
        this.IsEnabled = false;

        this.LoadEffects();
        this.CreateBuffers();

        // A dedicated compute queue means WaitIdle only waits for this component's raycast work.
        this.commandQueue = this.graphicsContext.Factory.CreateCommandQueue(CommandQueueType.Compute);
        this.commandQueue.Name = "RaycastOnCloudCommandQueue";

        return attached;
    }

    protected override void OnDetached()
    {
        // dispose all buffers
        this.pointPosInPixel.Dispose();
        this.mouse3DStaggingBuffer.Dispose();
        this.mouseInPointCloud.Dispose();

        // dispose command queue
        this.commandQueue.Dispose();

        // The buffers, effect and queue created in OnAttached are disposed before the base detach.
        base.OnDetached();
    }
}
