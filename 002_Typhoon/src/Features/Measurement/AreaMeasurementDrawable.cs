/*
 * Builds a polygon area measurement on a point cloud from mouse clicks. Each click places the next
 * point at the raycast hit under the cursor through an undoable command. Once three or more points
 * are placed, clicking the hovered first point closes the polygon. Points and edge lines come from
 * pools that start at four each and grow so that an unplaced point stays ahead of the last placed
 * one, serving as the moving end of the edge under the cursor. Each frame Draw lays out points,
 * the cursor marker and edges through MeasureArea, then runs hover tests whose result switches
 * raycast smoothing. While closed, an orange tessellated fill with an area label is built from the
 * placed points and removed whenever a point is dragged.
 */
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Prefabs;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Typhoon.Features.Camera3d;
using Typhoon.Features.Measurement.Commands;
using Typhoon.Features.PointSelection;
using Typhoon.Features.Undo;

namespace Typhoon.Features.Measurement
{
    /// <summary>
    /// Handles interactive area measuring on a point cloud: picking, drawing, and mesh fill.
    /// </summary>
    public class AreaMeasurementDrawable : Drawable3D
    {
        /// <summary>
        /// Scene camera behavior tagged MainCamera; only its OrthoEnable flag is read, to choose
        /// between orthographic and perspective picking and scaling.
        /// </summary>
        [BindComponent(isRequired: true, source: BindComponentSource.Scene, tag: "MainCamera")]
        public Camera3DBehavior CameraBehavior;

        /// <summary>
        /// Raycast solver on the same entity; its best world hit under the cursor is the source of
        /// every placed, dragged and previewed position, and its ApplySmoothing flag is set from
        /// the hover result each frame.
        /// </summary>
        [BindComponent(isRequired: true, source: BindComponentSource.Owner)]
        private RaycastSolver raycastOnCloud;

        [BindService] private AssetsService assetsService;
        [BindService] private UndoService undoService;
        [BindService] private GraphicsContext graphicsContext;

        /// <summary>
        /// Entity tagged Measures that parents every point, line and fill entity created here.
        /// </summary>
        [BindEntity(isRequired: true, source: BindEntitySource.Scene, tag: "Measures")]
        private Entity measureParentEntity;

        /// <summary>
        /// Active 3D camera captured on attach; its transform and projection feed the hover rays
        /// and the size scaling of points and lines.
        /// </summary>
        private Camera camera;
        private bool isMeasuringEnabled;
        /// <summary>
        /// Marker that follows the cursor while measuring is enabled; it is not in measurePoints
        /// and is never placed.
        /// </summary>
        private MeasurePoint pointerPoint;

        /// <summary>
        /// Pool of polygon vertices in placement order; PlacePoint always fills the first unplaced
        /// entry, and entries are reset but never removed here, so the pool only grows.
        /// </summary>
        private List<MeasurePoint> measurePoints = new List<MeasurePoint>();
        /// <summary>
        /// Owns the edge lines, area label and triangulation for the points above.
        /// </summary>
        private MeasureArea measureArea = new MeasureArea();

        private Material fillMeshMaterial;
        private Material hoverMaterial;

        private Prefab pointPrefab;
        private Prefab linePrefab;
        private Prefab textPrefab;

        /// <summary>
        /// True once the polygon is closed; it turns clicks into drag starts, keeps the closing
        /// edge drawn and allows the fill mesh.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// Current fill entity, or null when no fill is shown.
        /// </summary>
        private Entity areaFillEntity;

        public bool IsMeasuringEnabled
        {
            get => this.isMeasuringEnabled;
            set
            {
                // Setting the current value does nothing, so repeated sets don't wipe the
                // measurement.
                if (this.isMeasuringEnabled != value)
                {
                    this.isMeasuringEnabled = value;
                    // Any real change clears the polygon, so enabling starts fresh and disabling
                    // leaves nothing placed.
                    this.ResetMeasure();
                    this.pointerPoint.ShowEntity(value);

                    if (!this.isMeasuringEnabled)
                    {
                        // Disabling also removes every MeasureCommandBase command from the undo
                        // history.
                        this.ClearMeasureUndoStak();
                    }
                }
            }
        }

        public override void Draw(DrawContext drawContext)
        {
            if (!this.isMeasuringEnabled)
            {
                return;
            }

            this.DrawRulerVisuals();
            // Hover runs after the visuals so it can hide the cursor marker DrawRulerVisuals just
            // showed; smoothing is on only while the closed polygon has a hovered point.
            this.raycastOnCloud.ApplySmoothing = this.CheckHover();
        }

        /// <summary>
        /// Called while the button is held: moves the first point flagged as dragging to the cursor
        /// hit and removes the fill, which no longer matches; the fill is not rebuilt here.
        /// </summary>
        public void MousePressing()
        {
            Vector3 newPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();

            foreach (MeasurePoint point in this.measurePoints)
            {
                if (point.IsDragging)
                {
                    point.Position = newPosition;
                    this.DestroyAreaFillEntity();
                    return;
                }
            }
        }

        /// <summary>
        /// On release, records the drag of the first dragging point as an undoable command;
        /// GetLowerIndexFromDragging keeps at most one point dragging.
        /// </summary>
        public void MouseReleased()
        {
            foreach (MeasurePoint point in this.measurePoints)
            {
                if (point.IsDragging)
                {
                    this.undoService.Do(new MeasureSetAreaPointDragCommand(this, point));
                    return;
                }
            }
        }

        /// <summary>
        /// Closed polygon: a click only tries to start a drag. Otherwise it either closes the
        /// polygon (three or more placed and point 0 hovered) or places the first unplaced point at
        /// the cursor hit.
        /// </summary>
        public void PlacePoint()
        {
            if (this.isClosed)
            {
                this.CheckStartDragging();
                return;
            }

            int countPlaced = this.measurePoints.Count(p => p.IsPlaced);
            if (countPlaced >= 3 && this.measurePoints[0].IsHover)
            {
                this.undoService.Do(new MeasureClosePolygonCommand(this));
            }
            else
            {
                // Holds when at most one point is unplaced, keeping a spare: with 4 points and 3
                // placed, 3 > 2, so a fifth is added and two remain unplaced.
                if (countPlaced > this.measurePoints.Count - 2)
                {
                    MeasurePoint newPoint = new MeasurePoint();
                    newPoint.CreateEntity(this.pointPrefab, this.hoverMaterial, this.measureParentEntity);
                    this.measurePoints.Add(newPoint);
                }

                // Adds a line when there are no more lines than points minus one, so each new
                // point gets its line.
                this.measureArea.CheckCreateLine(this.measurePoints, this.linePrefab, this.textPrefab, this.measureParentEntity);

                bool hasPlacedPoint = false;
                foreach (MeasurePoint point in this.measurePoints)
                {
                    if (!point.IsPlaced)
                    {
                        this.undoService.Do(new MeasurePlacePointCommand(point, this.raycastOnCloud.GetBestRaycastWorldPosition()));
                        hasPlacedPoint = true;
                        break;
                    }
                }

                // Reached only when every point was already placed; the click is then treated as a
                // drag start.
                if (!hasPlacedPoint)
                {
                    this.CheckStartDragging();
                }
            }
        }

        /// <summary>
        /// Resets the pooled points and lines in place, keeping their entities for reuse, and
        /// destroys the fill.
        /// </summary>
        public void ResetMeasure()
        {
            this.isClosed = false;

            foreach (MeasurePoint point in this.measurePoints)
            {
                point.Reset();
            }

            this.measureArea.Reset();
            this.DestroyAreaFillEntity();
        }

        public void ChangeUnit()
        {
            this.measureArea.ChangeUnit();
        }

        /// <summary>
        /// Sets the closed flag and immediately builds or removes the fill to match.
        /// </summary>
        public void SetClosePolygon(bool close)
        {
            this.isClosed = close;
            this.UpdatePolygonMesh();
        }

        /// <summary>
        /// Rebuilds the fill from current positions when closed, otherwise removes it;
        /// MousePressing removes the fill during drags, so this is the way back.
        /// </summary>
        public void UpdatePolygonMesh()
        {
            if (this.isClosed)
            {
                this.CreateFillMesh();
            }
            else
            {
                this.DestroyAreaFillEntity();
            }
        }

        protected override bool OnAttached()
        {
            bool attach = base.OnAttached();

            // Load static assets
            this.assetsService.Load<Effect>(EvergineContent.Effects.Selection.MouseOnPointCloud, createInstance: false);
            this.fillMeshMaterial = this.assetsService.Load<Material>(EvergineContent.Materials.Measures.MeasureFillMaterial, createInstance: false);
            this.pointPrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasurePoint_weprefab, createInstance: false);
            this.linePrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasureLine_weprefab, createInstance: false);
            this.textPrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasureText_weprefab, createInstance: false);
            this.hoverMaterial = this.assetsService.Load<Material>(EvergineContent.Materials.Measures.MeasureHoverMaterial, createInstance: false);

            this.camera = this.Managers.RenderManager.ActiveCamera3D;

            // The cursor marker starts hidden; the IsMeasuringEnabled setter and DrawRulerVisuals
            // show it.
            this.pointerPoint = new MeasurePoint();
            this.pointerPoint.CreateEntity(this.pointPrefab, this.hoverMaterial, this.measureParentEntity);
            this.pointerPoint.ShowEntity(false);

            // Pre-creates four points; CheckCreateLine after each add creates one line each time
            // (0<=0, 1<=1, 2<=2, 3<=3), leaving four lines.
            for (int i = 0; i < 4; i++)
            {
                MeasurePoint newPoint = new MeasurePoint();
                newPoint.CreateEntity(this.pointPrefab, this.hoverMaterial, this.measureParentEntity);
                this.measurePoints.Add(newPoint);

                this.measureArea.CheckCreateLine(
                    this.measurePoints,
                    this.linePrefab,
                    this.textPrefab,
                    this.measureParentEntity);
            }

            // Puts the new points and lines into their reset state before first use.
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
            this.undoService.Clear<MeasureCommandBase>();
        }

        /// <summary>
        /// Detaches and destroys the fill and clears the field, so a second call does nothing.
        /// </summary>
        private void DestroyAreaFillEntity()
        {
            if (this.areaFillEntity != null)
            {
                this.measureParentEntity.DetachChild(this.areaFillEntity);
                this.areaFillEntity.Destroy();
                this.areaFillEntity = null;
            }
        }

        /// <summary>
        /// Replaces any old fill: triangulates the placed points (which also sets
        /// MeasureArea.TotalArea), wraps the mesh in a Model, instantiates it with the fill
        /// material, places the area label under it and adds it to the Measures parent.
        /// </summary>
        private void CreateFillMesh()
        {
            this.DestroyAreaFillEntity();

            this.measureArea.Triangulate(this.measurePoints, out Vector3[] verts, out ushort[] inds);

            Mesh mesh = this.CreateMesh(this.graphicsContext, verts, inds);
            if (mesh != null)
            {
                Model model = new Model("CustomModel", mesh);
                this.areaFillEntity = model.InstantiateModelHierarchy("MyModel", this.assetsService);

                var materialComponent = this.areaFillEntity.FindComponent<MaterialComponent>();
                materialComponent.Material = this.fillMeshMaterial;

                this.measureArea.CreateTextMesh(this.textPrefab, this.areaFillEntity);
                this.measureParentEntity.AddChild(this.areaFillEntity);
            }
        }

        /// <summary>
        /// Builds a pick ray. Orthographic: it starts at the cursor hit and points against the
        /// camera's Forward. Perspective: it runs from the camera through the hit.
        /// </summary>
        private bool CheckHover()
        {
            Vector3 cursorPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();

            Vector3 origin;
            Vector3 direction;

            bool isOrtho = this.CameraBehavior.OrthoEnable;

            if (isOrtho)
            {
                origin = cursorPosition;
                direction = -this.camera.Transform.Forward;
            }
            else
            {
                origin = this.camera.Transform.Position;
                direction = Vector3.Normalize(cursorPosition - origin);
            }

            var placedPoints = this.measurePoints.Where(p => p.IsPlaced);
            bool wasHover = false;

            foreach (MeasurePoint point in placedPoints)
            {
                // point.CheckHover is the left operand, so it runs for each placed point when
                // open; when closed the first hit hides the marker and ends the loop, leaving
                // later points untested this frame.
                if (point.CheckHover(origin, direction, isOrtho, this.camera.Projection, this.camera.Position) && this.isClosed)
                {
                    this.pointerPoint.ShowEntity(false);
                    wasHover = true;
                    break;
                }
            }

            return wasHover;
        }

        /// <summary>
        /// Flags the first hovered point as dragging and stores its position from before the drag.
        /// </summary>
        private void CheckStartDragging()
        {
            foreach (MeasurePoint point in this.measurePoints)
            {
                if (point.IsHover)
                {
                    point.IsDragging = true;
                    point.SetPreDragPosition(point.Position);
                    break;
                }
            }

            // Clears IsDragging on every point after the first dragging one, so at most one point
            // moves.
            this.GetLowerIndexFromDragging();
        }

        private void GetLowerIndexFromDragging()
        {
            bool alreadyDraggin = false;
            for (int i = 0; i < this.measurePoints.Count; i++)
            {
                if (alreadyDraggin)
                {
                    this.measurePoints[i].IsDragging = false;
                }
                else if (this.measurePoints[i].IsDragging)
                {
                    alreadyDraggin = true;
                }
            }
        }

        /// <summary>
        /// Shows placed points and hides the rest, shows the cursor marker, passes cursor and
        /// camera data to placed points, then lays out the edges.
        /// </summary>
        private void DrawRulerVisuals()
        {
            for (int index = 0; index < this.measurePoints.Count; index++)
            {
                MeasurePoint point = this.measurePoints[index];
                point.ShowEntity(point.IsPlaced);
            }

            Vector3 cursorPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();
            this.pointerPoint.ShowEntity(true);
            this.pointerPoint.UpdateTransform(cursorPosition, this.camera.Projection, this.camera.Transform.Position, this.CameraBehavior.OrthoEnable);

            foreach (MeasurePoint point in this.measurePoints)
            {
                if (point.IsPlaced)
                {
                    point.UpdateTransform(cursorPosition, this.camera.Projection, this.camera.Transform.Position, this.CameraBehavior.OrthoEnable);
                }
            }

            this.measureArea.UpdateMesureLines(
                this.measurePoints,
                this.isClosed,
                cursorPosition,
                this.CameraBehavior.OrthoEnable,
                this.camera.Projection,
                this.camera.Position);
        }

        /// <summary>
        /// Builds a GPU triangle list from unshared vertices, each colored orange; buffer sizes are
        /// element size times count, so 6 ushort indices take 12 bytes.
        /// </summary>
        private Mesh CreateMesh(GraphicsContext graphicsContext, Vector3[] vertices, ushort[] indices)
        {
            VertexPositionColor[] vertexData = new VertexPositionColor[vertices.Length];
            for (var i = 0; i < vertices.Length; i++)
            {
                vertexData[i] = new VertexPositionColor(vertices[i], Color.Orange);
            }

            var vertexBufferDescription = new BufferDescription()
            {
                SizeInBytes = (uint)(Unsafe.SizeOf<VertexPositionColor>() * vertexData.Length),
                Flags = BufferFlags.VertexBuffer | BufferFlags.ShaderResource,
                Usage = ResourceUsage.Default
            };

            var vertexBuffer = new VertexBuffer(
                graphicsContext.Factory.CreateBuffer(vertexData, ref vertexBufferDescription),
                VertexPositionColor.VertexFormat);

            var indexBufferDescription = new BufferDescription()
            {
                SizeInBytes = (uint)(sizeof(ushort) * indices.Length),
                Flags = BufferFlags.IndexBuffer | BufferFlags.ShaderResource,
                Usage = ResourceUsage.Default
            };

            var indexBuffer = new IndexBuffer(graphicsContext.Factory.CreateBuffer(indices, ref indexBufferDescription));

            return new Mesh(
                new VertexBuffer[] { vertexBuffer },
                indexBuffer,
                PrimitiveTopology.TriangleList);
        }
    }
}
