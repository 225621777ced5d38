/*
 * Lets the user measure a volume by clicking points on a point cloud. The placed points become the
 * vertices of a convex hull, drawn as a filled orange mesh with outline lines and a volume label.
 * Input arrives through PlacePoint, MousePressing and MouseReleased. Each placement and each
 * finished drag goes through the undo service as a measurement command whose Do and Undo call
 * UpdatePolygonMesh. Point and line entities are pooled and shown or hidden, while the fill entity
 * is destroyed and recreated on each rebuild.
 */
using System.Runtime.CompilerServices;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Prefabs;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Features.Camera3d;
using Typhoon.Features.Measurement.Commands;
using Typhoon.Features.PointSelection;
using Typhoon.Features.Undo;
using Color = Evergine.Common.Graphics.Color;
using Point = System.Drawing.Point;

namespace Typhoon.Features.Measurement;

public class VolumeMeasurementDrawable : Drawable3D
{
    /// <summary>
    /// Found through the MainCamera tag; its OrthoEnable flag chooses orthographic or perspective
    /// handling in hover tests and is passed to every visual update.
    /// </summary>
    [BindComponent(source: BindComponentSource.Scene, tag: "MainCamera")]
    public Camera3DBehavior CameraBehavior;

    [BindComponent]
    private RaycastSolver raycastOnCloud = null!;

    [BindService]
    private AssetsService assetsService = null!;

    [BindService]
    private UndoService undoService = null!;

    [BindService]
    private GraphicsContext graphicsContext = null!;

    /// <summary>
    /// Pool of measurement points: ten are created on attach, more are added by PlacePoint, and
    /// none are ever removed.
    /// </summary>
    private List<MeasurePoint> measurePoints = new List<MeasurePoint>();
    /// <summary>
    /// Pool of outline lines, grown in CreateFillMesh to one entry per triangle index; entries not
    /// needed for the current hull stay hidden.
    /// </summary>
    private List<MeasureLine> measureLines = new List<MeasureLine>();
    private MeasureVolume measureVolume = new MeasureVolume();

    [BindEntity(source: BindEntitySource.Scene, tag: "Measures")]
    private Entity measureParentEntity = null!;
    /// <summary>
    /// Captured once in OnAttached from the render manager's active camera and not refreshed
    /// afterwards.
    /// </summary>
    private Camera camera = null!;

    private bool isMeasuringEnabled;

    public bool IsMeasuringEnabled
    {
        get => isMeasuringEnabled;
        // Acts only when the value changes. Any toggle resets all points, lines and the fill and
        // shows or hides the pointer. Turning it off also clears the measurement commands from the
        // undo service.
        set
        {
            if (isMeasuringEnabled != value)
            {
                isMeasuringEnabled = value;
                ResetMeasure();
                this.pointerPoint.ShowEntity(value);
                if (!isMeasuringEnabled)
                {
                    ClearMeasureUndoStak();
                }
            }
        }
    }

    /// <summary>
    /// Follows the raycast hit under the cursor. It is not in measurePoints, so it is never placed
    /// and never becomes a hull vertex.
    /// </summary>
    private MeasurePoint pointerPoint = null!;
    private Material fillMeshMaterial = null!;
    private Material hoverMaterial = null!;
    private Prefab pointPrefab = null!;
    private Prefab linePrefab = null!;
    private Prefab textPrefab = null!;
    /// <summary>
    /// Null when fewer than four points are placed, or after DestroyVolumeFillEntity.
    /// </summary>
    private Entity? volumeFillEntity;

    public override void Draw(DrawContext drawContext)
    {
        if (!this.isMeasuringEnabled)
        {
            return;
        }

        this.DrawRulerVisuals();
        // CheckHover runs after DrawRulerVisuals, so a hover hides the pointer for the rest of the
        // frame; its result turns the raycast solver's smoothing on only while a placed point is
        // hovered.
        raycastOnCloud.ApplySmoothing = this.CheckHover();
    }

    /// <summary>
    /// Resets every pooled point and line and the volume label, then removes the fill; the pools
    /// keep their entities for reuse.
    /// </summary>
    public void ResetMeasure()
    {
        foreach (var measurePoint in this.measurePoints)
        {
            measurePoint.Reset();
        }

        foreach (var line in this.measureLines)
        {
            line.Reset();
        }
        this.measureVolume.Reset();

        this.DestroyVolumeFillEntity();
    }

    /// <summary>
    /// While the button is held, moves the first dragging point to the current raycast hit and
    /// removes the fill. The hull is rebuilt when the drag command created in MouseReleased runs.
    /// </summary>
    public void MousePressing()
    {
        Vector3 worldPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();
        foreach (var measurePoint in this.measurePoints)
        {
            if (measurePoint.IsDragging)
            {
                measurePoint.Position = worldPosition;
                this.DestroyVolumeFillEntity();
                break;
            }
        }
    }

    /// <summary>
    /// Turns the finished drag into an undoable command; that command's Do clears IsDragging and
    /// rebuilds the hull.
    /// </summary>
    public void MouseReleased()
    {
        foreach (var measurePoint in this.measurePoints)
        {
            if (measurePoint.IsDragging)
            {
                this.undoService.Do(new MeasureSetVolumePointDragCommand(this, measurePoint));
                break;
            }
        }
    }

    /// <summary>
    /// A click first tries to start a drag on a hovered point; only if none is hovered does it
    /// place the first unplaced pooled point at the raycast hit.
    /// </summary>
    public void PlacePoint()
    {
        if (this.CheckStartDragging())
        {
            return;
        }

        // True when fewer than two points are unplaced. Example: with 10 points and 9 placed, 9 >
        // 8 adds an eleventh point. With 8 placed, 8 > 8 is false. Either way at least one
        // unplaced point exists for the loop below.
        if (this.measurePoints.Count(p => p.IsPlaced) > (this.measurePoints.Count - 2))
        {
            MeasurePoint newPoint = new MeasurePoint();
            newPoint.CreateEntity(this.pointPrefab, this.hoverMaterial, this.measureParentEntity);
            this.measurePoints.Add(newPoint);
        }

        foreach (var measurePoint in this.measurePoints)
        {
            if (!measurePoint.IsPlaced)
            {
                Vector3 closePosition = this.raycastOnCloud.GetBestRaycastWorldPosition();
                this.undoService.Do(new MeasureSetVolumePointPlaceCommand(this, measurePoint, closePosition));
                break;
            }
        }

        this.UpdatePolygonMesh();
    }

    public void ChangeUnit()
    {
        this.measureVolume.ChangeUnit();
    }

    public void UpdatePolygonMesh()
    {
        this.DestroyVolumeFillEntity();
        // The fill needs at least four placed points: with 3, 3 > 3 is false and only the cleared
        // state remains; with 4, the hull is built.
        if (this.measurePoints.Count(p => p.IsPlaced) > 3)
        {
            this.CreateFillMesh();
        }
    }

    protected override bool OnAttached()
    {
        var attach = base.OnAttached();

        this.assetsService.Load<Effect>(EvergineContent.Effects.Selection.MouseOnPointCloud);

        this.fillMeshMaterial = this.assetsService.Load<Material>(EvergineContent.Materials.Measures.MeasureFillMaterial);
        this.pointPrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasurePoint_weprefab);
        this.linePrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasureLine_weprefab);
        this.textPrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasureText_weprefab);

        this.hoverMaterial = this.assetsService.Load<Material>(EvergineContent.Materials.Measures.MeasureHoverMaterial);

        this.camera = this.Managers.RenderManager.ActiveCamera3D;

        this.pointerPoint = new MeasurePoint();
        this.pointerPoint.CreateEntity(this.pointPrefab, this.hoverMaterial, this.measureParentEntity);
        this.pointerPoint.ShowEntity(false);

        // Ten points are pooled up front; PlacePoint grows the pool only once fewer than two
        // points remain unplaced.
        for (int i = 0; i < 10; i++)
        {
            MeasurePoint newPoint = new MeasurePoint();
            newPoint.CreateEntity(this.pointPrefab, this.hoverMaterial, this.measureParentEntity);
            this.measurePoints.Add(newPoint);
        }

        // Puts the freshly created pooled points into their reset state before first use.
        this.ResetMeasure();

        return attach;
    }

    protected override void OnDetached()
    {
        this.ResetMeasure();
        base.OnDetached();
    }

    private void ClearMeasureUndoStak()
    {
        undoService.Clear<MeasureCommandBase>();
    }

    private void CreateFillMesh()
    {
        this.DestroyVolumeFillEntity();
        var placedPoints = this.measurePoints.Where(p => p.IsPlaced).ToList();
        // Produces the hull's vertex positions and a flat index list with three entries per
        // triangle, which the loop below reads in threes.
        this.measureVolume.GetConvexHull(placedPoints, out var vertexPoints, out var triangles);

        // The line pool is sized by index count, so every triangle edge has its own slot even when
        // two triangles share that edge. Example: a tetrahedron has 4 triangles and 12 indices,
        // giving 12 slots, of which 6 unique edges are shown.
        if (this.measureLines.Count < triangles.Count())
        {
            int addCount = triangles.Count() - this.measureLines.Count;
            for (int i = 0; i < addCount; i++)
            {
                MeasureLine newLine = new MeasureLine(false);
                newLine.CreateMeasureLine(this.linePrefab, this.textPrefab, this.measureParentEntity);
                this.measureLines.Add(newLine);
            }
        }

        // Draw outline
        HashSet<(int, int)> edgeSet = new HashSet<(int, int)>();

        // Each undirected edge is keyed as (smaller index, larger index), so an edge shared by two
        // triangles is drawn once and its second slot is hidden.
        void AddEdgeAndDraw(int index, int a, int b, Vector3 pa, Vector3 pb)
        {
            var key = (Math.Min(a, b), Math.Max(a, b));
            if (!edgeSet.Contains(key))
            {
                edgeSet.Add(key);
                this.measureLines[index].ShowEntity(true);
                this.measureLines[index].UpdateLine(pa, pb, this.CameraBehavior.OrthoEnable, this.camera.Projection, this.camera.Position);
            }
            else
            {
                this.measureLines[index].ShowEntity(false);
            }
        }

        // Integer division of the index count by three gives the triangle count; for example, 12
        // indices give 4 triangles.
        uint numTriangles = (uint)triangles.Count() / 3;
        for (int i = 0; i < numTriangles; i++)
        {
            ushort a = triangles[i * 3];
            ushort b = triangles[i * 3 + 1];
            ushort c = triangles[i * 3 + 2];
            Vector3 pa = vertexPoints[a];
            Vector3 pb = vertexPoints[b];
            Vector3 pc = vertexPoints[c];
            int startIndex = i * 3;
            AddEdgeAndDraw(startIndex, a, b, pa, pb);
            AddEdgeAndDraw(startIndex + 1, b, c, pb, pc);
            AddEdgeAndDraw(startIndex + 2, c, a, pc, pa);
        }

        var meshVolume = this.CreateMesh(this.graphicsContext, vertexPoints, triangles);
        if (meshVolume is not null)
        {
            // The hull model is instantiated, given the fill material, labelled with the volume
            // text, and parented under the Measures entity so DestroyVolumeFillEntity can detach
            // it.
            var model = new Model("CustomModel", meshVolume);
            this.volumeFillEntity = model.InstantiateModelHierarchy("MyModel", this.assetsService);

            var materialComponent = this.volumeFillEntity.FindComponent<MaterialComponent>()!;
            materialComponent.Material = this.fillMeshMaterial;
            this.measureVolume.CreateTextMesh(this.textPrefab, this.volumeFillEntity);
            measureParentEntity.AddChild(this.volumeFillEntity);
        }
    }

    /// <summary>
    /// Marks the first hovered point as dragging and saves its current position as the pre-drag
    /// position that the drag command later restores on Undo. Returns whether a drag started.
    /// </summary>
    private bool CheckStartDragging()
    {
        bool hasDragging = false;
        foreach (var measurePoint in this.measurePoints)
        {
            if (measurePoint.IsHover)
            {
                measurePoint.IsDragging = true;
                measurePoint.SetPreDragPosition(measurePoint.Position);
                hasDragging = true;
                break;
            }
        }

        // Keeps only the lowest-indexed dragging point. Example: if points 2 and 5 are both
        // flagged, point 5 is cleared.
        this.GetLowerIndexFromDragging();
        return hasDragging;
    }

    private void GetLowerIndexFromDragging()
    {
        bool deleteNexts = false;
        for(int i = 0; i  < this.measurePoints.Count; i++)
        {
            if (deleteNexts)
            {
                this.measurePoints[i].IsDragging = false;
            }
            else if (this.measurePoints[i].IsDragging)
            {
                deleteNexts = true;
            }
        }
    }

    /// <summary>
    /// Builds a ray toward the raycast hit. In orthographic mode the ray starts at the hit and
    /// points opposite the camera's forward vector. In perspective mode it starts at the camera and
    /// points, normalised, at the hit. The first placed point that reports a hover hides the
    /// pointer and ends the search.
    /// </summary>
    private bool CheckHover()
    {
        var bestPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();

        var isOrtho = this.CameraBehavior.OrthoEnable;

        Vector3 origin;
        Vector3 direction;
        if (isOrtho)
        {
            origin = bestPosition;
            direction = -this.camera.Transform.Forward;
        }
        else
        {
            origin = this.camera.Transform.Position;
            direction = Vector3.Normalize(bestPosition - origin);
        }

        var placedMeasurePoint = this.measurePoints.Where(p => p.IsPlaced);
        bool isAnyPointHover = false;
        foreach (var measurePoint in placedMeasurePoint)
        {
            if (measurePoint.CheckHover(origin, direction, isOrtho, this.camera.Projection, this.camera.Position))
            {
                this.pointerPoint.ShowEntity(false);
                isAnyPointHover = true;
                break;
            }
        }

        return isAnyPointHover;
    }

    private void DrawRulerVisuals()
    {
        for (int i = 0; i < this.measurePoints.Count; i++)
        {
            var point = this.measurePoints[i];
            // Pooled points are shown only while placed, so unused pool entries stay invisible.
            point.ShowEntity(point.IsPlaced);
        }

        var closePosition = this.raycastOnCloud.GetBestRaycastWorldPosition();
        // The pointer is shown again every frame, even if CheckHover hid it in the previous frame.
        this.pointerPoint.ShowEntity(true);
        this.pointerPoint.UpdateTransform(closePosition, this.camera.Projection, this.camera.Transform.Position, this.CameraBehavior.OrthoEnable);
        foreach (var point in this.measurePoints)
        {
            if (point.IsPlaced)
            {
                point.UpdateTransform(closePosition, this.camera.Projection, this.camera.Transform.Position, this.CameraBehavior.OrthoEnable);
            }
        }

        // Updates the volume label from all points, using the same camera values as the point and
        // line updates.
        this.measureVolume.UpdateVolume(this.measurePoints, this.CameraBehavior.OrthoEnable, this.camera.Projection, this.camera.Position);
        foreach (var line in this.measureLines.Where(l => l.IsShown()))
        {
            line.UpdateScale(this.CameraBehavior.OrthoEnable, this.camera.Projection, this.camera.Position);
        }
    }

    /// <summary>
    /// Detaches the fill from its parent, destroys it and clears the field. It also hides all
    /// outline lines, so they reappear only when CreateFillMesh redraws them.
    /// </summary>
    private void DestroyVolumeFillEntity()
    {
        if (this.volumeFillEntity is not null)
        {
            this.measureParentEntity.DetachChild(this.volumeFillEntity);
            this.volumeFillEntity.Destroy();
            this.volumeFillEntity = null;
        }

        foreach (var line in this.measureLines)
        {
            line.ShowEntity(false);
        }
    }

    /// <summary>
    /// Builds a GPU mesh with every vertex coloured orange. The vertex buffer is sized as the size
    /// of VertexPositionColor times the vertex count, alongside a 16-bit index buffer, drawn as one
    /// triangle list. Because indices are ushort, they can address at most 65536 vertices.
    /// </summary>
    private Mesh? CreateMesh(GraphicsContext graphicsContext, Vector3[] vertices, ushort[] indices)
    {
        var vertexColors = new VertexPositionColor[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            vertexColors[i] = new VertexPositionColor(vertices[i], Color.Orange);
        }

        var vertexBufferDescription = new BufferDescription()
        {
            SizeInBytes = (uint)(Unsafe.SizeOf<VertexPositionColor>() * vertexColors.Length),
            Flags = BufferFlags.ShaderResource | BufferFlags.VertexBuffer,
            Usage = ResourceUsage.Default,
        };
        var vb = new VertexBuffer(graphicsContext.Factory.CreateBuffer(vertexColors, ref vertexBufferDescription), VertexPositionColor.VertexFormat);

        // Make an index buffer (2 bytes per index)
        var indexBufferSize = (uint)(sizeof(ushort) * indices.Length);
        var indexBufferDescription = new BufferDescription()
        {
            SizeInBytes = indexBufferSize,
            Flags = BufferFlags.IndexBuffer,
            Usage = ResourceUsage.Default,
        };
        var ib = new IndexBuffer(graphicsContext.Factory.CreateBuffer(indices, ref indexBufferDescription));

        // Return a mesh with one VB & one IB
        return new Mesh(new VertexBuffer[] { vb }, ib, PrimitiveTopology.TriangleList);
    }
}
