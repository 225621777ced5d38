/*
 * Measures the distance between two points picked on a point cloud. A click places point 0, then
 * point 1, each through an undoable command at the raycast hit under the cursor. Once both are
 * placed, a click starts dragging whichever point the pick ray hits. While the button is held,
 * MousePressing moves the dragged point, and MouseReleased records the drag as a command and ends
 * it. Each frame Draw sets point visibility and transforms and stretches the labelled line from
 * point 0 to point 1, or to the cursor until point 1 is placed. It also turns raycast smoothing on
 * while either point is hovered.
 */
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Prefabs;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using Typhoon.Features.Camera3d;
using Typhoon.Features.Measurement.Commands;
using Typhoon.Features.PointSelection;
using Typhoon.Features.Undo;

namespace Typhoon.Features.Measurement
{
    /// <summary>
    /// Handles interactive linear measuring on a point cloud: picking, drawing, and units.
    /// </summary>
    public class LinearMeasureDrawable : Drawable3D
    {
        /// <summary>
        /// Only OrthoEnable is read from this behavior, to choose the pick ray and scaling mode.
        /// </summary>
        [BindComponent(isRequired: true, source: BindComponentSource.Scene, tag: "MainCamera")]
        public Camera3DBehavior CameraBehavior;

        /// <summary>
        /// Source of every cursor hit position; its ApplySmoothing flag is set from the hover
        /// result each frame.
        /// </summary>
        [BindComponent(isRequired: true, source: BindComponentSource.Owner)]
        private RaycastSolver raycastOnCloud;

        [BindService] private AssetsService assetsService;
        [BindService] private UndoService undoService;

        [BindEntity(isRequired: true, source: BindEntitySource.Scene, tag: "Measures")]
        private Entity measureParentEntity;

        /// <summary>
        /// Fixed pair of endpoints; index 0 is always placed first.
        /// </summary>
        private MeasurePoint[] measurePoints = new MeasurePoint[2] { new MeasurePoint(), new MeasurePoint() };
        /// <summary>
        /// Single line carrying the distance label between the two endpoints.
        /// </summary>
        private MeasureLine measureLine = new MeasureLine(hasLabel: true);

        private Camera camera;
        private bool isMeasuringEnabled;
        private Material hoverMaterial;

        public bool IsMeasuringEnabled
        {
            get => this.isMeasuringEnabled;
            set
            {
                // Same-value sets are ignored; any real change resets both points and the line.
                if (this.isMeasuringEnabled != value)
                {
                    this.isMeasuringEnabled = value;
                    this.ResetMeasure();

                    if (!isMeasuringEnabled)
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
            // Hover runs after drawing and is true while either endpoint is under the pick ray.
            this.raycastOnCloud.ApplySmoothing = this.CheckHover();
        }

        public void MousePressing()
        {
            Vector3 newPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();
            // Point 0 takes precedence if both were flagged, though CheckStartDragging already
            // prevents that.
            if (this.measurePoints[0].IsDragging)
            {
                this.measurePoints[0].Position = newPosition;
            }
            else if (this.measurePoints[1].IsDragging)
            {
                this.measurePoints[1].Position = newPosition;
            }
        }

        public void MouseReleased()
        {
            // Each dragging point records its own command and then ends its drag.
            if (this.measurePoints[0].IsDragging)
            {
                this.undoService.Do(new MeasureSetDragPointCommand(this.measurePoints[0]));
                this.measurePoints[0].IsDragging = false;
            }

            if (this.measurePoints[1].IsDragging)
            {
                this.undoService.Do(new MeasureSetDragPointCommand(this.measurePoints[1]));
                this.measurePoints[1].IsDragging = false;
            }
        }

        public void PlacePoint()
        {
            Vector3 cursorPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();

            // Places the first unplaced endpoint; with both placed the click becomes a drag
            // attempt.
            if (!this.measurePoints[0].IsPlaced)
            {
                this.undoService.Do(new MeasurePlacePointCommand(this.measurePoints[0], cursorPosition));
            }
            else if (!this.measurePoints[1].IsPlaced)
            {
                this.undoService.Do(new MeasurePlacePointCommand(this.measurePoints[1], cursorPosition));
            }
            else
            {
                this.CheckStartDragging();
            }
        }

        public void ResetMeasure()
        {
            // Endpoints and line are reset in place; their entities are kept for reuse.
            this.measurePoints[0].Reset();
            this.measurePoints[1].Reset();
            this.measureLine.Reset();
        }

        public void ChangeUnit()
        {
            this.measureLine.ChangeUnit();
        }

        /// <summary>
        /// Loads the prefabs and hover material, captures the active camera, creates both endpoint
        /// entities and the line under the Measures parent, then resets them.
        /// </summary>
        protected override bool OnAttached()
        {
            bool attach = base.OnAttached();
            this.hoverMaterial = this.assetsService.Load<Material>(EvergineContent.Materials.Measures.MeasureHoverMaterial, createInstance: false);
            Prefab pointPrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasurePoint_weprefab, createInstance: false);
            Prefab linePrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasureLine_weprefab, createInstance: false);
            Prefab textPrefab = this.assetsService.Load<Prefab>(EvergineContent.Prefabs.Measures.MeasureText_weprefab, createInstance: false);

            this.camera = this.Managers.RenderManager.ActiveCamera3D;

            this.measurePoints[0].CreateEntity(pointPrefab, this.hoverMaterial, this.measureParentEntity);
            this.measurePoints[1].CreateEntity(pointPrefab, this.hoverMaterial, this.measureParentEntity);
            this.measureLine.CreateMeasureLine(linePrefab, textPrefab, this.measureParentEntity);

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
        /// Orthographic: the ray starts at the cursor hit and points against the camera's Forward.
        /// Perspective: it runs from the camera through the hit.
        /// </summary>
        private bool CheckHover()
        {
            Vector3 cursorPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();
            Vector3 camPosition = this.camera.Transform.Position;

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
                origin = camPosition;
                direction = Vector3.Normalize(cursorPosition - origin);
            }

            Matrix4x4 cameraProjection = this.camera.Projection;

            // Both points are tested from the ray origin.
            bool hoverPointZero = this.measurePoints[0].CheckHover(origin, direction, isOrtho, cameraProjection, camPosition);
            bool hoverPointOne = this.measurePoints[1].CheckHover(origin, direction, isOrtho, cameraProjection, camPosition);

            return hoverPointZero | hoverPointOne;
        }

        /// <summary>
        /// Builds the same pick ray as CheckHover and lets each endpoint set its own dragging flag.
        /// </summary>
        private void CheckStartDragging()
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

            this.measurePoints[0].CheckDragging(origin, direction, isOrtho, this.camera.Projection, this.camera.Position);
            this.measurePoints[1].CheckDragging(origin, direction, isOrtho, this.camera.Projection, this.camera.Position);

            // If the ray hits both endpoints, only point 0 is dragged.
            if (this.measurePoints[0].IsDragging && this.measurePoints[1].IsDragging)
            {
                this.measurePoints[1].IsDragging = false;
            }
        }

        private void DrawRulerVisuals()
        {
            // Point 0 is hidden only when point 1 is placed and point 0 is not; before any
            // placement point 0 shows and point 1 stays hidden.
            if (this.measurePoints[0].IsPlaced || !this.measurePoints[1].IsPlaced)
            {
                this.measurePoints[0].ShowEntity(true);
            }
            else
            {
                this.measurePoints[0].ShowEntity(false);
            }

            if (this.measurePoints[0].IsPlaced || this.measurePoints[1].IsPlaced)
            {
                this.measurePoints[1].ShowEntity(true);
            }
            else
            {
                this.measurePoints[1].ShowEntity(false);
            }

            Vector3 cursorPosition = this.raycastOnCloud.GetBestRaycastWorldPosition();
            Vector3 camPosition = this.camera.Transform.Position;
            Matrix4x4 cameraProjection = this.camera.Projection;
            // Both endpoints receive the cursor and camera data every frame, placed or not.
            this.measurePoints[0].UpdateTransform(cursorPosition, cameraProjection, camPosition, this.CameraBehavior.OrthoEnable);
            this.measurePoints[1].UpdateTransform(cursorPosition, cameraProjection, camPosition, this.CameraBehavior.OrthoEnable);

            // The line appears with the first placed point, and its far end follows the cursor
            // until point 1 is placed.
            this.measureLine.ShowEntity(this.measurePoints[0].IsPlaced || this.measurePoints[1].IsPlaced);
            this.measureLine.UpdateLine(
                this.measurePoints[0].Position,
                this.measurePoints[1].IsPlaced ? this.measurePoints[1].Position : cursorPosition,
                this.CameraBehavior.OrthoEnable,
                cameraProjection,
                camPosition);
        }
    }
}
