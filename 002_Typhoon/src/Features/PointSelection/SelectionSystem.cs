/*
 * The public calls only queue work: each one captures the tool state it needs (cursor rectangle,
 * raycast point, radius, range, label, mode names) in a closure on pendingOperations. Draw, when
 * it is handed a ProgressiveDrawContext, keeps that context, refreshes the tool preview and
 * helpers, and hooks ApplyPendingOperations to the post-render event. That handler unhooks itself,
 * runs the queue on the frame's command buffer, copies the selection generation to the Gaussian
 * splat scenes and requests another render. Nothing runs before the first such Draw, and a stroke
 * should begin with StartPointSelection before its SelectPoints calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Microsoft.Extensions.Logging;
using Typhoon.Effects.Selection;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Undo;

namespace Typhoon.Features.PointSelection;

/// <summary>
/// Selects, labels and deletes points with the selector tools (rectangle, brush, sphere, cube) or
/// by index range and label. Each selection stroke gets a new selection generation on the
/// progressive draw context; the points it reaches take that generation, and the ones between the
/// deletion and the selection generations are the selected ones. The GPU work of a request runs
/// after the frame's render, over the clouds drawn in it.
/// </summary>
public class SelectionSystem : Drawable3D
{
    private const uint GroupSize = 1024;
    /// <summary>
    /// The longest run of points a single dispatch covers, equal to 65535 times GroupSize; longer
    /// cloud ranges are split into several dispatches.
    /// </summary>
    private const uint MaxNumThreadsToLaunch = 67107840;

    /// <summary>
    /// Optional: without a raycast solver, the brush, sphere and cube centres fall back to the
    /// origin.
    /// </summary>
    [BindComponent(isRequired: false)]
    private RaycastSolver raycastSolver = null!;

    [BindSceneManager]
    private SceneEntitiesManager sceneEntitiesManager = null!;

    [BindService]
    private AssetsService assetsService = null!;

    [BindService]
    private UndoService undoService = null!;

    [BindService]
    private ILogger logger = null!;

    /// <summary>
    /// Work queued by the public calls, run in FIFO order after the next frame's render with that
    /// frame's context and command buffer.
    /// </summary>
    private readonly Queue<Action<ProgressiveDrawContext, CommandBuffer>> pendingOperations = new();

    private SelectPoints selectPoints = null!;
    private LabelSelection labelSelection = null!;
    private OperationInPoints operationInPoints = null!;
    private Typhoon.Effects.Selection.GaussianSplatting.OperationInSplats operationInSplats = null!;

    /// <summary>
    /// Null until Draw receives a ProgressiveDrawContext; StartPointSelection and DeleteSelection
    /// do nothing until then.
    /// </summary>
    private ProgressiveDrawContext? drawContext;
    private Selectors selector = Selectors.Rectangle;
    private Entity? sphereHelper;
    private Entity? cubeHelper;

    public Point CurrentCursorPixel { get; set; }

    public Point InitialCursorPixel { get; set; }

    public uint NumDeletedPoints { get; set; }

    /// <summary>
    /// Radius of the brush and the sphere, and half side of the cube, in world units.
    /// </summary>
    public float Radius { get; set; } = 1;

    /// <summary>
    /// True while the tools select; false while they unselect.
    /// </summary>
    public bool Selecting { get; private set; } = true;

    /// <summary>
    /// Set by selecting calls and cleared by DeleteSelection; an unselect stroke after a select
    /// leaves it true.
    /// </summary>
    public bool IsThereAnySelection { get; private set; }

    public bool IsRectangleEnabled => this.selector == Selectors.Rectangle;

    public bool IsBrushEnabled => this.selector == Selectors.Brush;

    public bool IsSphereEnabled => this.selector == Selectors.Sphere;

    public bool IsCubeEnabled => this.selector == Selectors.Cube;

    public void SetRectangleMode() => this.selector = Selectors.Rectangle;

    public void SetBrushMode() => this.selector = Selectors.Brush;

    public void SetSphereMode() => this.selector = Selectors.Sphere;

    public void SetCubeMode() => this.selector = Selectors.Cube;

    public void SwitchSelection() => this.Selecting = !this.Selecting;

    /// <summary>
    /// Starts a stroke: the points it reaches get a new selection generation.
    /// </summary>
    public void StartPointSelection()
    {
        if (this.drawContext != null)
        {
            // RunSelectPoints reads this value when the queued work runs, not when it is queued,
            // so all requests queued before the next frame use the latest value.
            this.drawContext.CurrentSelectionId++;
        }
    }

    /// <summary>
    /// Selects (or unselects) the points the current tool covers.
    /// </summary>
    public void SelectPoints()
    {
        // Directive names are the enum names in upper case, e.g. Selectors.Brush with Selecting
        // true gives BRUSH and SELECT.
        var selectorName = this.selector.ToString().ToUpperInvariant();
        var modeName = (this.Selecting ? Mode.Select : Mode.Unselect).ToString().ToUpperInvariant();
        var center = this.raycastSolver?.GetBestRaycastWorldPosition() ?? Vector3.Zero;
        // The pixel rectangle is normalised so a drag in any direction works: from (300, 200) to
        // (100, 250) gives min (100, 200) and max (300, 250).
        var minPixel = new Vector2(Math.Min(this.InitialCursorPixel.X, this.CurrentCursorPixel.X), Math.Min(this.InitialCursorPixel.Y, this.CurrentCursorPixel.Y));
        var maxPixel = new Vector2(Math.Max(this.InitialCursorPixel.X, this.CurrentCursorPixel.X), Math.Max(this.InitialCursorPixel.Y, this.CurrentCursorPixel.Y));
        float radius = this.Radius;

        // Only selecting strokes set the flag; unselecting leaves it as it was.
        this.IsThereAnySelection |= this.Selecting;
        this.Enqueue((context, commandBuffer) =>
        {
            // Values captured at call time are written to the shader parameters when the frame
            // runs; the cube bounds are the centre plus and minus the radius on each axis.
            this.selectPoints.ParamsBuffer_Pos = center;
            this.selectPoints.ParamsBuffer_SquaredRadius = radius * radius;
            this.selectPoints.ParamsBuffer_MinPixel = minPixel;
            this.selectPoints.ParamsBuffer_MaxPixel = maxPixel;
            this.selectPoints.ParamsBuffer_MinPoint = center - new Vector3(radius);
            this.selectPoints.ParamsBuffer_MaxPoint = center + new Vector3(radius);
            // The full index range is passed, so each drawn cloud is clipped only by its own start
            // and end.
            this.RunSelectPoints(context, commandBuffer, 0, uint.MaxValue, selectorName, modeName);
        });
    }

    /// <summary>
    /// Applies a mode (select, unselect, invert) to every point in an index range.
    /// </summary>
    public void SelectRange(SelectRange range)
    {
        uint start = range.StartIndex;
        uint end = range.EndIndex;
        var modeName = range.SelectionMode.ToString().ToUpperInvariant();
        // Any mode other than Unselect sets the flag; Unselect clears it.
        this.IsThereAnySelection = range.SelectionMode != Mode.Unselect;
        // Each range request opens its own generation, unlike SelectPoints, which relies on the
        // caller's StartPointSelection.
        this.StartPointSelection();
        this.Enqueue((context, commandBuffer) => this.RunSelectPoints(context, commandBuffer, start, end, Selectors.Range.ToString().ToUpperInvariant(), modeName));
    }

    /// <summary>
    /// Selects the points of a range that carry a label.
    /// </summary>
    public void SelectLabel(SelectRange range)
    {
        uint start = range.StartIndex;
        uint end = range.EndIndex;
        uint label = (uint)range.LabelId;
        this.IsThereAnySelection = true;
        this.StartPointSelection();
        this.Enqueue((context, commandBuffer) =>
        {
            // The label to match is set before the shared RunSelectPoints call, which dispatches
            // with the LABEL directive and SELECT mode.
            this.selectPoints.ParamsBuffer_SelectLabel = label;
            this.RunSelectPoints(context, commandBuffer, start, end, Selectors.Label.ToString().ToUpperInvariant(), Mode.Select.ToString().ToUpperInvariant());
        });
    }

    /// <summary>
    /// Gives a label to the selected points of a range.
    /// </summary>
    public void LabelPoints(SelectRange range)
    {
        uint start = range.StartIndex;
        uint end = range.EndIndex;
        uint label = (uint)range.LabelId;
        // Clouds are flagged as modified when the label is queued, before the GPU work has run.
        this.MarkCloudsModified();
        this.Enqueue((context, commandBuffer) =>
        {
            context.BindPointBuffers(this.labelSelection);
            this.labelSelection.ParamsBuffer_LabelToSet = label;
            // Each batch gets the clipped range's end as NumPoints and its first index as Offset,
            // with at most MaxNumThreadsToLaunch threads.
            foreach (var (offset, count, batchEnd) in Dispatches(context, start, end))
            {
                this.labelSelection.ParamsBuffer_NumPoints = batchEnd;
                this.labelSelection.ParamsBuffer_Offset = offset;
                this.labelSelection.Run1D(commandBuffer, count, GroupSize);
            }
        });
    }

    /// <summary>
    /// Deletes the selected points, as an undoable command.
    /// </summary>
    public void DeleteSelection()
    {
        // Nothing is deleted before the first progressive draw, or when no selecting call has set
        // the flag.
        if (this.drawContext == null || !this.IsThereAnySelection)
        {
            return;
        }

        // The command goes through the undo service so it can be undone; afterwards the flag is
        // cleared and the clouds are flagged for export.
        this.undoService.Do(new DeletePointsCommand(this.drawContext, this.operationInPoints, this.operationInSplats, this.sceneEntitiesManager, this.logger));
        this.IsThereAnySelection = false;
        this.MarkCloudsModified();
    }

    public override void Draw(DrawContext drawContext)
    {
        // Other draw contexts are ignored, so selection works only under progressive rendering.
        if (drawContext is not ProgressiveDrawContext context)
        {
            return;
        }

        this.drawContext = context;
        this.UpdatePreview(context);

        if (this.pendingOperations.Count > 0)
        {
            // Removing before adding keeps a single subscription when several draws happen before
            // the post-render event fires.
            context.OnPostRender -= this.ApplyPendingOperations;
            context.OnPostRender += this.ApplyPendingOperations;
        }
    }

    protected override bool OnAttached()
    {
        bool attached = base.OnAttached();

        this.selectPoints = new SelectPoints(this.assetsService.Load<Effect>(EvergineContent.Effects.Selection.SelectPoints));
        this.labelSelection = new LabelSelection(this.assetsService.Load<Effect>(EvergineContent.Effects.Selection.LabelSelection));
        this.operationInPoints = new OperationInPoints(this.assetsService.Load<Effect>(EvergineContent.Effects.Selection.OperationInPoints));
        this.operationInSplats = new Typhoon.Effects.Selection.GaussianSplatting.OperationInSplats(this.assetsService.Load<Effect>(EvergineContent.Effects.Selection.GaussianSplatting.OperationInSplats));

        // The helpers are looked up by tag only among direct children and may be absent;
        // ShowHelper then does nothing.
        this.sphereHelper = this.Owner.ChildEntities.FirstOrDefault(e => e.Tag == "SphereLineMesh");
        this.cubeHelper = this.Owner.ChildEntities.FirstOrDefault(e => e.Tag == "CubeLineMesh");

        return attached;
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();
        // Deactivation hides both helpers; the position and scale arguments are not used when
        // hiding.
        this.ShowHelper(this.sphereHelper, false, Vector3.Zero, 1);
        this.ShowHelper(this.cubeHelper, false, Vector3.Zero, 1);
    }

    /// <summary>
    /// Splits [start, end) over each cloud of the last batch: a cloud spanning 100 to 500 with
    /// range 0 to uint.MaxValue yields (100, 400, 500); a cloud of 100,000,000 points from 0 yields
    /// (0, 67107840, 100000000) and (67107840, 32892160, 100000000). Clouds outside the range yield
    /// nothing.
    /// </summary>
    private static IEnumerable<(uint Offset, uint Count, uint End)> Dispatches(ProgressiveDrawContext context, uint start, uint end)
    {
        foreach (var cloud in context.CloudRenderBatcher.PreviousBatch)
        {
            uint from = Math.Max(cloud.StartIndex, start);
            uint to = Math.Min(cloud.EndIndex, end);
            for (uint i = from; i < to; i += MaxNumThreadsToLaunch)
            {
                yield return (i, Math.Min(to - i, MaxNumThreadsToLaunch), to);
            }
        }
    }

    /// <summary>
    /// Sets the frame-wide parameters once, then for each cloud its world matrix, with the same
    /// clipping and batching as Dispatches.
    /// </summary>
    private void RunSelectPoints(ProgressiveDrawContext context, CommandBuffer commandBuffer, uint start, uint end, string selectorName, string modeName)
    {
        context.BindPointBuffers(this.selectPoints);
        this.selectPoints.ParamsBuffer_WindowSize = new UInt2(context.Camera.Display.Width, context.Camera.Display.Height);
        this.selectPoints.ParamsBuffer_SelectionId = context.CurrentSelectionId;
        this.selectPoints.ParamsBuffer_CurrentDeletionId = context.CurrentDeletionId;
        this.selectPoints.ActiveDirectivesNames = [selectorName, modeName];

        foreach (var cloud in context.CloudRenderBatcher.PreviousBatch)
        {
            this.selectPoints.PerDrawCall_WorldMatrix = cloud.WorldMatrix;
            uint from = Math.Max(cloud.StartIndex, start);
            uint to = Math.Min(cloud.EndIndex, end);
            for (uint i = from; i < to; i += MaxNumThreadsToLaunch)
            {
                this.selectPoints.ParamsBuffer_NumPoints = to;
                this.selectPoints.ParamsBuffer_Offset = i;
                this.selectPoints.Run1D(commandBuffer, Math.Min(to - i, MaxNumThreadsToLaunch), GroupSize);
            }
        }
    }

    /// <summary>
    /// Labels and deletions change the clouds' points, so a project save exports them again.
    /// </summary>
    private void MarkCloudsModified()
    {
        // Every point-cloud entity is flagged, not only those the request touched.
        foreach (var entity in this.sceneEntitiesManager.GetPointCloudEntities())
        {
            entity.FindComponent<PointCloudDrawable>().ModifiedCloud = true;
        }
    }

    private void Enqueue(Action<ProgressiveDrawContext, CommandBuffer> operation)
    {
        this.pendingOperations.Enqueue(operation);
    }

    private void ApplyPendingOperations(DrawContext drawContext, CommandBuffer commandBuffer)
    {
        // The handler unhooks itself first, so it runs once for each frame that queued work.
        drawContext.OnPostRender -= this.ApplyPendingOperations;
        var context = (ProgressiveDrawContext)drawContext;

        commandBuffer.BeginDebugMarker("PointSelection");
        // Drains everything queued so far, including requests from several calls, within one debug
        // marker.
        while (this.pendingOperations.Count > 0)
        {
            this.pendingOperations.Dequeue()(context, commandBuffer);
        }

        commandBuffer.EndDebugMarker();

        foreach (var entity in this.sceneEntitiesManager.GetGaussianSplatsEntities())
        {
            var splat = entity.FindComponent<Evergine.GaussianSplatting.GSplatMesh>()?.GSplatScene;
            if (splat != null)
            {
                // Splat scenes get the generation after the queue runs, so they follow the latest
                // StartPointSelection.
                splat.CurrentSelectionID = context.CurrentSelectionId;
            }
        }

        context.RequestRender(true);
    }

    private void UpdatePreview(ProgressiveDrawContext context)
    {
        bool shapeTool = this.IsBrushEnabled || this.IsSphereEnabled || this.IsCubeEnabled;
        // With the rectangle tool, or without a raycast solver, the centre is the origin.
        var center = shapeTool ? this.raycastSolver?.WorldPosition ?? Vector3.Zero : Vector3.Zero;

        if (shapeTool)
        {
            context.CurrentPreviewSelector = this.selector;
            context.SelectionSpherePosition = center;
            // The context's sphere radius holds the squared radius, as the shader parameter does
            // in SelectPoints.
            context.SelectionSphereRadius = this.Radius * this.Radius;
            context.MinSelectionCube = center - new Vector3(this.Radius);
            context.MaxSelectionCube = center + new Vector3(this.Radius);
        }

        this.ShowHelper(this.sphereHelper, this.IsSphereEnabled, center, this.Radius);
        // Radius is half the cube's side, so the cube helper is scaled by twice it, while the
        // sphere helper is scaled by the radius.
        this.ShowHelper(this.cubeHelper, this.IsCubeEnabled, center, this.Radius * 2);
    }

    private void ShowHelper(Entity? helper, bool visible, Vector3 position, float scale)
    {
        if (helper == null)
        {
            return;
        }

        helper.IsEnabled = visible;
        if (visible)
        {
            var transform = helper.FindComponent<Transform3D>();
            transform.Position = position;
            transform.LocalScale = new Vector3(scale);
        }
    }
}
