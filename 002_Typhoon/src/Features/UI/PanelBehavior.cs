/*
 * Draws a fixed ImGui side panel on the right every frame and writes user edits straight back to
 * the bound components and managers. The panel has a scene list grouped by category, camera
 * settings and the properties of the selected entity. Update anchors the window, then draws the
 * sections in order: scene list, camera view, entity properties, and an IFC progress bar while a
 * load is running. The scene manager's SelectedEntity is the shared state: the list sets it and
 * the property sections read it. OnAttached binds the icon textures once, and the stopwatch
 * started in OnActivated must exist before Update counts frames.
 */
using Evergine.Bindings.Imgui;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.GaussianSplatting;
using Evergine.Mathematics;
using Evergine.UI;
using System.Diagnostics;
using System.Linq;

namespace Typhoon.Features.UI
{
    public class PanelBehavior : Behavior
    {
        /// <summary>
        /// Size of the eye and trash icon buttons. Its height also sets the row height of each
        /// entity selectable, so the names line up with the icons.
        /// </summary>
        private static readonly Vector2 ImageButtonSize = new Vector2(16f);
        /// <summary>
        /// Radians-to-degrees factor (180 divided by pi). The rotation editor multiplies by it to
        /// show degrees and divides by it to store radians.
        /// </summary>
        private static readonly float RadiansToDegrees = 57.295776f;

        #region Properties

        [BindSceneManager(false, true)]
        private Typhoon.Features.ProgressiveRendering.PointDataManager pointDataManager;

        [BindComponent(true, true)]
        private LabelsLegendUIComponent labelsLegendUIComponent;

        [BindComponent(true, true)]
        private UILogicUnit uiLogicUnit;

        [BindComponent(true, true, BindComponentSource.Scene, "MainCamera", true)]
        private Camera3D camera;

        [BindComponent(true, true, BindComponentSource.Scene, "MainCamera", true)]
        private Camera3d.Camera3DBehavior cameraBehavior;

        [BindService]
        private IO.IOService ioService;

        [BindService]
        private AssetsService assetsService;

        [BindSceneManager(false, true)]
        private EntityManager entityManager;

        [BindSceneManager(false, true)]
        private SceneEntitiesManager sceneManager;

        /// <summary>
        /// fps holds the frame count of the last completed window of just over a second. fpsCounter
        /// counts frames in the current window, and fpsTimer measures how long that window has run.
        /// </summary>
        private int fps;
        int fpsCounter;
        private Stopwatch fpsTimer;

        /// <summary>
        /// ImGui bindings for the icon textures. They are created in OnAttached and reused by every
        /// entity row on every frame.
        /// </summary>
        private ImTextureRef deleteTextureId;
        private ImTextureRef enableTextureId;
        private ImTextureRef disableTextureId;
        /// <summary>
        /// Context-stage percentage used in the weighted IFC total. It only rises during the
        /// context stage, is reset to 0 while the file is still being read, and is pinned to 100
        /// once geometry generation starts.
        /// </summary>
        private int oldIFCContextProgress;

        #endregion

        #region Override

        /// <summary>
        /// Applies the panel style and sets ImGui's double-click window to 0.75 seconds through the
        /// native IO struct. It also loads the trash, eye and crossed-eye textures into ImGui
        /// bindings that are kept for the life of the behavior.
        /// </summary>
        protected override unsafe bool OnAttached()
        {
            bool isAttached = base.OnAttached();

            Style.Apply();

            ImGuiManager imGuiManager = Managers.FindManager<ImGuiManager>();
            var ioPtr = ImguiNative.igGetIO_Nil();
            ioPtr->MouseDoubleClickTime = 0.75f;

            Texture deleteTexture = this.assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_trash_png);
            this.deleteTextureId = imGuiManager.CreateImGuiBinding(deleteTexture);
            Texture enableTexture = this.assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_eye_png);
            this.enableTextureId = imGuiManager.CreateImGuiBinding(enableTexture);
            Texture disableTexture = this.assetsService.Load<Texture>(EvergineContent.Textures.fi_rr_eye_crossed_png);
            this.disableTextureId = imGuiManager.CreateImGuiBinding(disableTexture);

            return isAttached;
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // Started here rather than in OnAttached. CalculateFPS reads it on every Update.
            this.fpsTimer = Stopwatch.StartNew();
        }

        protected override unsafe void Update(TimeSpan gameTime)
        {
            this.CalculateFPS();

            // Runs before the window is built, so it uses ImGui's mouse-capture flag from the
            // current IO state.
            this.WorkaroundImGuiScrollBeingPassedToCamera3D();

            Vector2 displaySize = ImGuiUtils.GetIODisplaySize();
            // The Vector2.UnitX pivot puts the window's top-right corner at (display width, menu
            // bar height), so the panel hugs the right edge just below the menu bar.
            // ImGuiCond.Always reapplies this every frame, and with NoMove and NoResize the user
            // cannot change it.
            ImguiNative.igSetNextWindowPos(new Vector2(displaySize.X, MenuBarBehavior.EmpiricHeight), ImGuiCond.Always, Vector2.UnitX);
            // Fixed 390-pixel width, with the height filling the display below the menu bar.
            ImguiNative.igSetNextWindowSize(new Vector2(390, displaySize.Y - MenuBarBehavior.EmpiricHeight), ImGuiCond.Always);
            ImguiNative.igBegin("Panel", null, ImGuiWindowFlags.NoResize | ImGuiWindowFlags.NoMove | ImGuiWindowFlags.NoScrollbar);

            this.ShowSceneManager();

            this.ShowCameraView();

            this.ShowEntityProperties();

            // The IFC bars are drawn at the bottom of the panel only while a load is flagged as in
            // progress.
            if (this.ioService.IFCLoadInProgress)
            {
                this.IFCProgressBar();
            }

            ImguiNative.igEnd();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Draws one row per entity: a selectable name, an enable/disable eye button and a delete
        /// button. Each row pushes its running index as an ImGui ID so the shared labels
        /// "##EnableDisable" and "##Delete" stay unique. Indices restart at 0 on every call, which
        /// is why the caller wraps each list in its own string ID.
        /// </summary>
        private void SelectableEntityHierarchy(IEnumerable<Entity> entities)
        {
            int index = 0;
            foreach (var entity in entities)
            {
                var entityName = entity.Name;
                ImguiNative.igPushID_Int(index++);
                bool isSelected = entity == this.sceneManager.SelectedEntity;

                ImguiNative.igAlignTextToFramePadding();
                if (ImguiNative.igSelectable_Bool(entityName, isSelected, ImGuiSelectableFlags.AllowDoubleClick, new(250, ImageButtonSize.Y)))
                {
                    // A double-click centers the camera through the UI logic unit, which works on
                    // the current selection, so this entity is made selected for that call. If a
                    // different entity was selected before, that selection is restored, so the
                    // double-click centers the view without changing the selection.
                    if (ImguiNative.igIsMouseDoubleClicked_Nil(ImGuiMouseButton.Left))
                    {
                        var auxSelectedEntity = this.sceneManager.SelectedEntity;
                        this.sceneManager.SelectedEntity = entity;
                        this.uiLogicUnit.CenterOnSelectedEntity();

                        if (auxSelectedEntity != null && auxSelectedEntity != entity)
                        {
                            this.sceneManager.SelectedEntity = auxSelectedEntity;
                        }
                    }
                    else
                    {
                        // A single click toggles: clicking the already selected row clears the
                        // selection, and clicking any other row selects it.
                        this.sceneManager.SelectedEntity = isSelected ? null : entity;
                    }
                }

                ImguiNative.igSameLine(0, -1);
                // The icon shows the action a click will take: the disable texture while the
                // entity is enabled and the enable texture while it is disabled, matching the
                // tooltip below.
                ImTextureRef imTextureRef = entity.IsEnabled ? this.disableTextureId : this.enableTextureId;
                if (ImguiNative.igImageButton("##EnableDisable", imTextureRef, ImageButtonSize, Vector2.Zero, Vector2.One, Vector4.Zero, Vector4.One))
                {
                    entity.IsEnabled = !entity.IsEnabled;
                }
                if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
                {
                    ImguiNative.igSetTooltip(entity.IsEnabled ? "Disable" : "Enable");
                }

                ImguiNative.igSameLine(0, -1);
                if (ImguiNative.igImageButton("##Delete", this.deleteTextureId, ImageButtonSize, Vector2.Zero, Vector2.One, Vector4.Zero, Vector4.One))
                {
                    // Deleting clears the selection whatever entity was selected, not only when
                    // the removed one was.
                    this.entityManager.Remove(entity);
                    this.sceneManager.SelectedEntity = null;
                }
                if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
                {
                    ImguiNative.igSetTooltip("Delete");
                }


                ImguiNative.igPopID();
            }
        }
        /// <summary>
        /// Lists point clouds, IFC models, Gaussian splats and segmentation entities under one
        /// header, in that order. Each list gets its own string ID scope because
        /// SelectableEntityHierarchy numbers rows from 0; without it, the first row of every list
        /// would share the same widget IDs.
        /// </summary>
        private void ShowSceneManager()
        {
            if (ImguiNative.igCollapsingHeader_TreeNodeFlags("Scene Manager", ImGuiTreeNodeFlags.DefaultOpen))
            {
                ImguiNative.igPushID_Str("PointCloud");
                this.SelectableEntityHierarchy(this.sceneManager.GetPointCloudEntities());
                ImguiNative.igPopID();

                ImguiNative.igPushID_Str("IFCModel");
                this.SelectableEntityHierarchy(this.sceneManager.GetIFCModelsEntities());
                ImguiNative.igPopID();

                ImguiNative.igPushID_Str("GaussianSplat");
                this.SelectableEntityHierarchy(this.sceneManager.GetGaussianSplatsEntities());
                ImguiNative.igPopID();

                ImguiNative.igPushID_Str("Segmentation");
                this.SelectableEntityHierarchy(this.sceneManager.GetSegmentationEntities());
                ImguiNative.igPopID();
            }

        }

        /// <summary>
        /// While ImGui wants the mouse, for example when the cursor is over this panel, camera zoom
        /// is turned off so wheel scrolling over the UI does not also zoom the 3D view. The flag is
        /// recomputed every frame, so zoom comes back as soon as the mouse leaves the ImGui
        /// windows.
        /// </summary>
        private void WorkaroundImGuiScrollBeingPassedToCamera3D()
        {
            this.cameraBehavior.DisableZoom = ImGuiUtils.GetIOWantCaptureMouse();
        }

        /// <summary>
        /// Draws nothing when no entity is selected. Under a header titled with the entity's Tag, a
        /// point cloud gets its full panel, which includes its own transform editor; any other
        /// entity with a Transform3D gets only the transform editor. The Gaussian splat section is
        /// added after either, but only when both splat renderers are present.
        /// </summary>
        private void ShowEntityProperties()
        {
            if (this.sceneManager.SelectedEntity == null)
            {
                return;
            }

            if (ImguiNative.igCollapsingHeader_TreeNodeFlags(sceneManager.SelectedEntity.Tag, ImGuiTreeNodeFlags.DefaultOpen))
            {
                var pointCloud = this.sceneManager.SelectedEntity?.FindComponent<ProgressiveRendering.PointCloudDrawable>();
                if (pointCloud != null)
                {
                    this.PointCloudEntityPanel(pointCloud);
                }
                else
                {
                    var transform3D = this.sceneManager.SelectedEntity?.FindComponent<Transform3D>();
                    if (transform3D != null)
                    {
                        TransformPanelView(transform3D);
                    }
                }

                // Gaussian Splat
                var gSplatRenderer = this.sceneManager.SelectedEntity.FindComponent<GSplatRenderer>();
                var gSplatPointRenderer = this.sceneManager.SelectedEntity.FindComponent<GSplatPointRenderer>();
                if (gSplatRenderer != null && gSplatPointRenderer != null)
                {
                    ImguiNative.igSeparator();
                    GaussianSplatEntityPanel(gSplatRenderer, gSplatPointRenderer);
                }
            }
        }

        private void PointCloudEntityPanel(ProgressiveRendering.PointCloudDrawable pointCloud)
        {
            // Render settings
            if (ImguiNative.igTreeNodeEx_Str("Cloud render settings", ImGuiTreeNodeFlags.DefaultOpen))
            {
                // The load bar appears only while fewer points are loaded than assigned. For
                // example, 2,000,000 of 8,000,000 gives 0.25, shown as "25.00%" together with the
                // load time.
                if (pointDataManager.NumAssignedPoints > pointDataManager.NumPoints)
                {
                    float percent = (float)this.pointDataManager.NumPoints / (float)this.pointDataManager.NumAssignedPoints;
                    ImguiNative.igProgressBar(percent, new(-1, 0), $"{percent * 100.0f:0.00}% ({this.ioService.LoadTimeInSeconds} s)");
                }

                ImguiNative.igLabelText("Points", this.pointDataManager.NumPoints.ToString());

                // PointSize is unsigned, so it passes through an int for the slider; the slider
                // keeps it within 0..8 before it is written back.
                var auxSize = (int)pointDataManager.PointSize;
                if (ImGuiUtils.SliderInt("Pixel expansion", ref auxSize, 0, 8))
                {
                    this.pointDataManager.PointSize = (uint)auxSize;
                }

                // The slider edits the field directly by ref. On change, the value is floored to a
                // whole million, so 12,345,678 becomes 12,000,000; the 1,000,000 slider minimum
                // keeps the result at least one million.
                if (ImGuiUtils.SliderInt("Points per frame", ref this.pointDataManager.MaxPointsPerFrame, 1000000, 50000000))
                {
                    this.pointDataManager.MaxPointsPerFrame = (this.pointDataManager.MaxPointsPerFrame / 1000000) * 1000000;
                }
                ImguiNative.igTreePop();
            }


            // Transform
            ImguiNative.igSeparator();
            var transform3D = this.sceneManager.SelectedEntity?.FindComponent<Transform3D>();
            if (transform3D != null)
            {
                TransformPanelView(transform3D);
            }

            // Labels
            ImguiNative.igSeparator();
            if (ImguiNative.igTreeNodeEx_Str("Point cloud labels", ImGuiTreeNodeFlags.DefaultOpen))
            {
                this.labelsLegendUIComponent.Show(pointCloud);
                ImguiNative.igTreePop();
            }
        }

        private unsafe void GaussianSplatEntityPanel(GSplatRenderer gSplatRenderer, GSplatPointRenderer gSplatPointRenderer)
        {
            // Render mode
            if (ImguiNative.igTreeNodeEx_Str("Gaussian Splat render mode", ImGuiTreeNodeFlags.DefaultOpen))
            {
                // Reads the splat scene from the selected entity's GSplatMesh each frame the node
                // is open.
                GSplatScene gSplatScene = this.sceneManager.SelectedEntity.FindComponent<GSplatMesh>().GSplatScene;

                // Dropdown menu with 3 options: Point, Gaussian, Depth
                string[] items = ["Point", "Gaussian", "Depth"];

                // The combo index is derived from the current state. Depth (2) wins whenever
                // RenderDepth is set; otherwise the index is 1 if the Gaussian renderer is enabled
                // and 0 (Point) if not.
                int selectedItem = gSplatRenderer.IsEnabled ? 1 : 0;
                selectedItem = gSplatScene.RenderDepth ? 2 : selectedItem;

                // ImGui's combo takes all items as one string, with each item ended by a null
                // character and an extra null at the very end. That is why the items are joined
                // with "\0" and one more terminator is appended.
                string joinedItemList = string.Join("\0", items).Trim();
                ImguiNative.igCombo_Str("##GSplatRenderer", &selectedItem, $"{joinedItemList}\0", items.Length);

                // Written back every frame, not only on change. Gaussian and Depth both use the
                // Gaussian renderer, Point uses only the point renderer, and depth rendering is on
                // only for index 2.
                gSplatRenderer.IsEnabled = selectedItem >= 1;
                gSplatPointRenderer.IsEnabled = selectedItem == 0;
                gSplatScene.RenderDepth = selectedItem == 2;

                // The alpha threshold is editable only in depth mode. It is copied into a local
                // because the native slider needs a pointer, and then stored back.
                if (gSplatScene.RenderDepth)
                {
                    float alphaThreshold = gSplatScene.AlphaThreshold;
                    ImguiNative.igSliderFloat("Alpha threshold", &alphaThreshold, 0, 1, "%.3f", ImGuiSliderFlags.None);
                    ImguiNative.igSetItemTooltip("Only splats with higher alpha than this threshold will be considered for measurements tools");
                    gSplatScene.AlphaThreshold = alphaThreshold;
                }

                ImguiNative.igTreePop();
            }
        }

        /// <summary>
        /// Shared bounds for Vector3Editor. float.MinValue and float.MaxValue leave position
        /// unbounded, zero is the lower bound for scale, and plus or minus 180 bounds each rotation
        /// axis in degrees.
        /// </summary>
        private static Vector3 defaultMaxValues = new Vector3(float.MaxValue);
        private static Vector3 defaultMinValues = new Vector3(float.MinValue);
        private static Vector3 defaultZeroValues = Vector3.Zero;
        private static Vector3 rotationMinValues = new Vector3(-180);
        private static Vector3 rotationMaxValues = new Vector3(180);

        /// <summary>
        /// Draws a label and three drag fields on one line, each preceded by a colored X, Y or Z
        /// button used only as an axis tag. Field width is the available item width minus 30 pixels
        /// for the tags, split in three. Edits go into a copy, and origVector is replaced only when
        /// at least one axis changed this frame; the return value tells the caller whether to apply
        /// it.
        /// </summary>
        private unsafe bool Vector3Editor(string label, ref Vector3 origVector, in Vector3 minValues, in Vector3 maxValues,
                              float speed = 1, string format = "%.3f", ImGuiSliderFlags flags = ImGuiSliderFlags.None)
        {
            ImguiNative.igPushID_Str(label);

            ImguiNative.igText(label);

            var result = false;
            var editableVector = origVector;
            float itemWidth = (ImguiNative.igCalcItemWidth() - 30) / 3;

            // The outer label ID plus these per-axis int IDs keep the "##X", "##Y" and "##Z"
            // fields unique across the several editors in one window.
            ImguiNative.igPushID_Int(0);
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.Button, new(0.8f, 0.1f, 0.15f, 0.7f));
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ButtonHovered, new(0.9f, 0.2f, 0.2f, 0.5f));
            ImguiNative.igButton("X", new Vector2(18, 0)); // fake button
            // Pops the two button colors pushed just above, so only this tag button is tinted.
            ImguiNative.igPopStyleColor(2);
            ImguiNative.igSameLine(0, 2);
            ImguiNative.igSetNextItemWidth(itemWidth);
            result |= ImguiNative.igDragFloat("##X", &editableVector.X, speed, minValues.X, maxValues.X, format, flags);
            ImguiNative.igPopID();

            ImguiNative.igSameLine(0, 5);
            ImguiNative.igPushID_Int(1);
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.Button, new(0.2f, 0.7f, 0.2f, 0.7f));
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ButtonHovered, new(0.3f, 0.8f, 0.3f, 0.5f));
            ImguiNative.igButton("Y", new Vector2(18, 0)); // fake button
            ImguiNative.igPopStyleColor(2);
            ImguiNative.igSameLine(0, 2);
            ImguiNative.igSetNextItemWidth(itemWidth);
            result |= ImguiNative.igDragFloat("##Y", &editableVector.Y, speed, minValues.Y, maxValues.Y, format, flags);
            ImguiNative.igPopID();

            ImguiNative.igSameLine(0, 5);
            ImguiNative.igPushID_Int(2);
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.Button, new(0.1f, 0.25f, 0.8f, 0.7f));
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ButtonHovered, new(0.2f, 0.35f, 0.9f, 0.5f));
            ImguiNative.igButton("Z", new Vector2(18, 0)); // fake button
            ImguiNative.igPopStyleColor(2);
            ImguiNative.igSameLine(0, 2);
            ImguiNative.igSetNextItemWidth(itemWidth);
            result |= ImguiNative.igDragFloat("##Z", &editableVector.Z, speed, minValues.Z, maxValues.Z, format, flags);
            ImguiNative.igPopID();

            ImguiNative.igPopID();
            if (result)
            {
                origVector = editableVector;
            }

            return result;
        }

        /// <summary>
        /// Rotation in degrees is cached for the entity it was read from and edited across frames,
        /// instead of being recomputed from LocalRotation each frame. It is refreshed only when the
        /// selected entity changes, so rotation changes made elsewhere to the same entity do not
        /// show here until the selection moves.
        /// </summary>
        private Entity rotationEditEntity;
        private Vector3 editableRotationDegrees;
        private void TransformPanelView(Transform3D transform3D)
        {
            if (ImguiNative.igTreeNodeEx_Str("Transform", ImGuiTreeNodeFlags.DefaultOpen))
            {
                Vector3 auxPosition = transform3D.LocalPosition;
                if (Vector3Editor("Position", ref auxPosition, in defaultMinValues, in defaultMaxValues, 0.1f))
                {
                    transform3D.LocalPosition = auxPosition;
                }

                // Detect if the entity is changed, reset the edit vector of rotation (necessary to avoid gimbal lock and other issues).
                if (this.rotationEditEntity != this.sceneManager.SelectedEntity)
                {
                    this.rotationEditEntity = this.sceneManager.SelectedEntity;
                    this.editableRotationDegrees = transform3D.LocalRotation * RadiansToDegrees;
                }

                // AlwaysClamp keeps each typed or dragged angle within -180..180, and the result
                // is converted back to radians before it is stored.
                if (Vector3Editor("Rotation (degrees)", ref editableRotationDegrees, in rotationMinValues, in rotationMaxValues, 0.1f, flags: ImGuiSliderFlags.AlwaysClamp))
                {
                    transform3D.LocalRotation = editableRotationDegrees / RadiansToDegrees;
                }

                Vector3 auxScale = transform3D.LocalScale;
                // AlwaysClamp stops a negative scale at 0, and the Max calls below then raise any
                // axis to at least 1e-8, so a scale of exactly zero is never stored.
                if (Vector3Editor("Scale", ref auxScale, in defaultZeroValues, in defaultMaxValues, 0.1f, "%.1f", ImGuiSliderFlags.AlwaysClamp))
                {
                    auxScale.X = Math.Max(auxScale.X, 1e-8f);
                    auxScale.Y = Math.Max(auxScale.Y, 1e-8f);
                    auxScale.Z = Math.Max(auxScale.Z, 1e-8f);
                    transform3D.LocalScale = auxScale;
                }
                ImguiNative.igTreePop();
            }
        }

        /// <summary>
        /// Counts frames and, once more than 1000 ms have elapsed, publishes the count as fps and
        /// restarts the window. For example, 60 frames over 1.01 s shows 60. Because each window
        /// runs slightly past a second, the figure is frames per window rather than an exact
        /// per-second rate.
        /// </summary>
        private void CalculateFPS()
        {
            this.fpsCounter++;
            if (this.fpsTimer.ElapsedMilliseconds > 1000)
            {
                this.fps = this.fpsCounter;
                this.fpsCounter = 0;
                this.fpsTimer.Restart();
            }
        }

        private void ShowCameraView()
        {
            if (ImguiNative.igCollapsingHeader_TreeNodeFlags("Camera View", ImGuiTreeNodeFlags.DefaultOpen))
            {
                // Position and speed are copied back every frame whether or not the widgets
                // changed them; the Vector3Editor result is not used here.
                Vector3 auxPosition = this.camera.Transform.Position;
                Vector3Editor("Position", ref auxPosition, in defaultMinValues, in defaultMaxValues, 0.1f);
                this.camera.Transform.Position = auxPosition;

                float auxSpeed = this.cameraBehavior.Speed;
                ImGuiUtils.SliderFloat("Speed", ref auxSpeed, 1f, 100f);
                this.cameraBehavior.Speed = auxSpeed;

                float auxNearPlane = this.camera.NearPlane;
                float auxFarPlane = this.camera.FarPlane;

                // Each plane's slider range depends on the other plane's value from the start of
                // the frame, keeping at least one unit between them. Near runs from 0.1 to far
                // minus 1, and far runs from near plus 1 to 1000; for example, with far at 500,
                // near can go up to 499.
                ImGuiUtils.SliderFloat("Near plane", ref auxNearPlane, 0.1f, auxFarPlane - 1);
                ImGuiUtils.SliderFloat("Far plane", ref auxFarPlane, auxNearPlane + 1, 1000f);
                this.camera.FarPlane = auxFarPlane;
                this.camera.NearPlane = auxNearPlane;

                ImguiNative.igLabelText("FPS", this.fps.ToString());
            }
        }

        /// <summary>
        /// The total weights the three stages at 25%, 65% and 10%. For example, reading done (100),
        /// context at 40 and geometry at 0 gives 25 + 26 + 0 = 51. The context term uses
        /// oldIFCContextProgress from before this frame's update, so it lags one frame behind;
        /// below the total, only the first unfinished stage gets its own bar.
        /// </summary>
        private void IFCProgressBar()
        {
            // Each stage value is clamped so out-of-range reports cannot push a bar outside
            // 0..100.
            int openingProgress = Math.Clamp(this.ioService.IFCOpenProgress, 0, 100);
            int contextProgress = Math.Clamp(this.ioService.IFCContextProgress, 0, 100);
            int geometryProgress = Math.Clamp(this.ioService.IFCGeometryProgress, 0, 100);

            float totalProgress = (openingProgress * 0.25f + this.oldIFCContextProgress * 0.65f + geometryProgress * 0.1f);
            ImguiNative.igProgressBar(totalProgress / 100f, new(-1, 0), $"Load progress: {totalProgress: 0}%");

            if (openingProgress < 100)
            {
                ImguiNative.igProgressBar(openingProgress / 100f, new(-1, 0), $"Reading IFC file: {openingProgress} %");
                this.oldIFCContextProgress = 0;
                return;
            }

            if (contextProgress < 100)
            {
                ImguiNative.igProgressBar(contextProgress / 100f, new(-1, 0), $"Processing IFC model: {contextProgress} %");
                this.oldIFCContextProgress = Math.Max(contextProgress, this.oldIFCContextProgress);
                return;
            }

            if (geometryProgress < 100)
            {
                ImguiNative.igProgressBar(geometryProgress / 100f, new(-1, 0), $"Generating geometry: {geometryProgress} %");
                this.oldIFCContextProgress = 100;
                return;
            }
        }
        #endregion
    }
}
