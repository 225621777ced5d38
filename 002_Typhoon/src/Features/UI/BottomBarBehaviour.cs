/*
 * Draws the application's bottom toolbars with ImGui on every frame and turns button clicks and
 * shortcuts into state changes on the undo, selection, measurement and manipulation components it
 * binds. Update always draws the primary toolbox. A second toolbox appears just above it while
 * point selection is on, and a measurement toolbox takes the same spot while a ruler is active.
 * Tool buttons call DisableOptions before setting up their own mode, so choosing a tool clears
 * selection, ruler and manipulator state. Update also keeps the previous frame's selection and
 * precision states and acts only when they change: entering selection turns on splat selection
 * rendering, and measuring or brush selection switches the adaptive far plane.
 */
using System;
using System.Linq;
using Evergine.Bindings.Imgui;
using Evergine.Common.Graphics;
using Evergine.Common.Input;
using Evergine.Common.Input.Keyboard;
using Evergine.Common.Input.Mouse;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Framework.Services;
using Evergine.GaussianSplatting;
using Evergine.Mathematics;
using Evergine.UI;
using Point = Evergine.Mathematics.Point;
using Typhoon.Features.Camera3d;
using Typhoon.Features.Manipulation;
using Typhoon.Features.Measurement;
using Typhoon.Features.PointSelection;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Undo;

namespace Typhoon.Features.UI
{
    /// <summary>
    /// Keeps UI state across frames: the selection state and the precision state seen on the
    /// previous frame, and a reusable label request.
    /// </summary>
    public class BottomBarBehaviour : Behavior
    {
        /// <summary>
        /// Gap in pixels between the bottom edge of the display and the bottom of the primary
        /// toolbox; the secondary toolboxes are placed relative to it.
        /// </summary>
        private const int Margin = 20;
        /// <summary>
        /// Used by all three toolbox windows. They have no title bar and stay in place, and each is
        /// resized to fit whatever widgets were drawn in the current frame, so hiding a button
        /// shrinks the bar.
        /// </summary>
        private const ImGuiWindowFlags ToolboxFlags =
            ImGuiWindowFlags.NoTitleBar |
            ImGuiWindowFlags.NoMove |
            ImGuiWindowFlags.NoCollapse |
            ImGuiWindowFlags.AlwaysAutoResize;

        /// <summary>
        /// Places the pivot at the horizontal middle and bottom edge of the window. The position
        /// given to igSetNextWindowPos is therefore where the window's bottom-centre lands, which
        /// keeps each bar centred as its width changes.
        /// </summary>
        private static readonly Vector2 Pivot = new Vector2(.5F, 1F);
        /// <summary>
        /// A width of zero lets ImGui size the button to its label. The height is fixed at 40
        /// pixels for the text buttons that sit in the same row as image buttons.
        /// </summary>
        private static readonly Vector2 StrechWidthFixedHeightSize = new Vector2(0, 40);

        /// <summary>
        /// Lets other code ask for the current selection to be deleted. DeleteButton reads it and
        /// clears it only when a deletion actually runs, so a request stays pending until then.
        /// </summary>
        public bool IsDeleteRequested { get; set; }

        /// <summary>
        /// The true argument marks these services as required bindings.
        /// </summary>
        [BindService(true)]
        private AssetsService assetsService = null;

        [BindService(true)]
        private GraphicsPresenter graphicsPresenter = null;

        [BindService(true)]
        private UndoService undoService = null;

        [BindSceneManager(false, true)]
        private SceneEntitiesManager sceneManager = null;

        [BindSceneManager(false, true)]
        private PointDataManager pointDataManager = null;

        /// <summary>
        /// Looked up across the scene by the Manipulator tag, matching only this exact type.
        /// </summary>
        [BindComponent(isExactType: true, source: BindComponentSource.Scene, tag: "Manipulator", isRequired: false)]
        private GenericManipulator genericManipulator = null;

        /// <summary>
        /// Looked up on the owning entity and allowed to stay unbound.
        /// </summary>
        [BindComponent(isRequired: false)]
        private SelectionSystem selectionSystem = null;

        [BindComponent(isRequired: false)]
        private RaycastSolver raycastOnCloud = null;

        [BindComponent(isRequired: false)]
        private LinearMeasureDrawable linearMeasureDrawable = null;

        [BindComponent(isRequired: false)]
        private AreaMeasurementDrawable areaMeasureDrawable = null;

        [BindComponent(isRequired: false)]
        private VolumeMeasurementDrawable volumeMeasureDrawable = null;

        /// <summary>
        /// Searched for in the scene. Update switches it on and off to follow
        /// IsPrecisionModeNeeded.
        /// </summary>
        [BindComponent(source: BindComponentSource.Scene, isRequired: false)]
        private AdaptiveFarPlane adaptiveFarPlane = null;

        /// <summary>
        /// ImGui texture handles, created once in LoadTextures and reused by the image buttons on
        /// every frame.
        /// </summary>
        private ImTextureRef undoTextureId;
        private ImTextureRef rectangleSelectionTextureId;
        private ImTextureRef brushSelectionTextureId;
        private ImTextureRef cubeSelectionTextureId;
        private ImTextureRef sphereSelectionTextureId;
        private ImTextureRef pointerTextureId;
        private ImTextureRef translateTextureId;
        private ImTextureRef rotateTextureId;
        private ImTextureRef scaleTextureId;
        private ImTextureRef selectTextureId;
        private ImTextureRef unselectTextureId;
        private ImTextureRef deleteTextureId;
        private ImTextureRef lineRuleTextureId;
        private ImTextureRef areaRuleTextureId;
        private ImTextureRef volumeRuleTextureId;
        private ImTextureRef measureTapeTextureId;

        /// <summary>
        /// The precision state last written to adaptiveFarPlane. Update writes the far plane only
        /// when a new value differs from this one, and OnDetached uses it to undo an enable.
        /// </summary>
        private bool wasPrecisionModeNeeded;

        /// <summary>
        /// Wraps selectionSystem.IsEnabled, so the selection system itself holds the truth about
        /// whether selection mode is on.
        /// </summary>
        private bool IsSelectionEnabled
        {
            get => this.selectionSystem.IsEnabled;
            set => this.selectionSystem.IsEnabled = value;
        }

        /// <summary>
        /// The selection state at the end of the previous Update, used to detect the frame on which
        /// selection turns on.
        /// </summary>
        private bool wasSelectionEnabled;

        /// <summary>
        /// Transparent background drawn behind each icon; the tint passed alongside it is
        /// Vector4.One, which leaves icons uncoloured.
        /// </summary>
        private readonly Vector4 iconBackgroundColor = Vector4.Zero;

        /// <summary>
        /// Reusable label request. The combo writes LabelId into it directly, and the Set label
        /// button fills in the index range before passing it to LabelPoints.
        /// </summary>
        private SelectRange selectRange = new SelectRange();

        /// <summary>
        /// Loads the icons and then resets every tool, so the bar starts with nothing active and
        /// the manipulator set to no operation. The result of the base call is returned unchanged.
        /// </summary>
        protected override bool OnAttached()
        {
            bool isAttached = base.OnAttached();
            this.LoadTextures();
            this.DisableOptions();

            return isAttached;
        }

        protected override void OnDetached()
        {
            // Switches the far plane off only if this behaviour was the one that switched it on.
            if (this.wasPrecisionModeNeeded && this.adaptiveFarPlane != null)
            {
                this.adaptiveFarPlane.IsEnabled = false;
                this.wasPrecisionModeNeeded = false;
            }

            base.OnDetached();
        }

        protected override void Update(TimeSpan gameTime)
        {
            // Null-conditional: the result is null when no display has focus.
            var keyboard = this.graphicsPresenter.FocusedDisplay?.KeyboardDispatcher;

            // The image-button padding applies to both toolboxes drawn below. It is popped after
            // them, so the push and pop must stay paired around the drawing calls.
            ImguiNative.igPushStyleVar_Vec2(ImGuiStyleVar.ImGuiStyleVar_FramePadding, Style.ImageButtonPadding);

            this.PrimaryToolBox(keyboard);

            // The secondary toolbox exists only while selection is on. Raycasting and the view of
            // selected points are set again on each frame of that state.
            if (this.IsSelectionEnabled)
            {
                this.SecondaryToolBox(keyboard);
                this.raycastOnCloud.IsEnabled = true;
                this.pointDataManager.ViewSelectedPoints = this.selectionSystem.IsEnabled;

                // True only on the first frame on which selection is found on without going
                // through EnableSelection, which already updates wasSelectionEnabled. In that case
                // splat selection rendering is turned on once.
                if (this.wasSelectionEnabled != this.IsSelectionEnabled)
                {
                    EnableSelection();
                }
            }
            // Recorded after drawing, because the toolboxes can change the selection state during
            // this frame.
            this.wasSelectionEnabled = this.IsSelectionEnabled;

            ImguiNative.igPopStyleVar(1);

            // Acts only on a change. For example, when a ruler is clicked, the next check returns
            // true while false is stored, so the far plane is enabled once; later frames with the
            // same value write nothing.
            bool isPrecisionNeeded = this.IsPrecisionModeNeeded();
            if (isPrecisionNeeded != this.wasPrecisionModeNeeded)
            {
                if (this.adaptiveFarPlane != null)
                {
                    this.adaptiveFarPlane.IsEnabled = isPrecisionNeeded;
                }
                this.wasPrecisionModeNeeded = isPrecisionNeeded;
            }
        }

        /// <summary>
        /// Loads each icon as an engine texture and wraps it in an ImGui binding. The redo button
        /// reuses the undo handle drawn mirrored, and both delete buttons share one handle.
        /// </summary>
        private void LoadTextures()
        {
            // The ImGui manager converts engine textures into handles that ImGui image buttons can
            // draw.
            ImGuiManager imGuiManager = Managers.FindManager<ImGuiManager>();

            Evergine.Common.Graphics.Texture undoTexture = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_rotate_left_png);
            this.undoTextureId = imGuiManager.CreateImGuiBinding(undoTexture);

            Evergine.Common.Graphics.Texture rectangleSelectionIcon = assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_square_dashed_png);
            this.rectangleSelectionTextureId = imGuiManager.CreateImGuiBinding(rectangleSelectionIcon);

            Evergine.Common.Graphics.Texture brushSelectionIcon = assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_paint_brush_png);
            this.brushSelectionTextureId = imGuiManager.CreateImGuiBinding(brushSelectionIcon);

            Evergine.Common.Graphics.Texture cubeSelectionIcon = assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_cube_png);
            this.cubeSelectionTextureId = imGuiManager.CreateImGuiBinding(cubeSelectionIcon);

            Evergine.Common.Graphics.Texture sphereSelectionIcon = assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_sphere_png);
            this.sphereSelectionTextureId = imGuiManager.CreateImGuiBinding(sphereSelectionIcon);

            Evergine.Common.Graphics.Texture pointerIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_cursor_png);
            this.pointerTextureId = imGuiManager.CreateImGuiBinding(pointerIcon);

            Evergine.Common.Graphics.Texture translateIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_arrows_png);
            this.translateTextureId = imGuiManager.CreateImGuiBinding(translateIcon);

            Evergine.Common.Graphics.Texture rotateIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_rotate_reverse_png);
            this.rotateTextureId = imGuiManager.CreateImGuiBinding(rotateIcon);

            Evergine.Common.Graphics.Texture scaleIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_arrows_h_png);
            this.scaleTextureId = imGuiManager.CreateImGuiBinding(scaleIcon);

            Evergine.Common.Graphics.Texture selectIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_plus_png);
            this.selectTextureId = imGuiManager.CreateImGuiBinding(selectIcon);

            Evergine.Common.Graphics.Texture unselectIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_minus_png);
            this.unselectTextureId = imGuiManager.CreateImGuiBinding(unselectIcon);

            Evergine.Common.Graphics.Texture deleteIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_trash_png);
            this.deleteTextureId = imGuiManager.CreateImGuiBinding(deleteIcon);

            Evergine.Common.Graphics.Texture lineRuleIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_ruler_horizontal_png);
            this.lineRuleTextureId = imGuiManager.CreateImGuiBinding(lineRuleIcon);

            Evergine.Common.Graphics.Texture areaRuleIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_ruler_combined_png);
            this.areaRuleTextureId = imGuiManager.CreateImGuiBinding(areaRuleIcon);

            Evergine.Common.Graphics.Texture volumeRulerIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_model_cube_rule_png);
            this.volumeRuleTextureId = imGuiManager.CreateImGuiBinding(volumeRulerIcon);

            Evergine.Common.Graphics.Texture measureTapeIcon = this.assetsService.Load<Evergine.Common.Graphics.Texture>(EvergineContent.Textures.fi_rr_measuring_tape_png);
            this.measureTapeTextureId = imGuiManager.CreateImGuiBinding(measureTapeIcon);
        }

        /// <summary>
        /// Bottom-centre bar with four groups: undo/redo, selection modes, rulers, and then
        /// manipulation. For example, on a 1920×1080 display its bottom-centre is placed at (960,
        /// 1060) on every frame.
        /// </summary>
        private unsafe void PrimaryToolBox(KeyboardDispatcher keyboard)
        {
            Vector2 displaySize = ImGuiUtils.GetIODisplaySize();

            ImguiNative.igSetNextWindowPos(new Vector2(displaySize.X / 2, displaySize.Y - Margin), ImGuiCond.Always, Pivot);

            bool open = true;
            // The open flag is required by the call but never read afterwards; without a title bar
            // there is no close button to clear it.
            ImguiNative.igBegin("PrimaryToolBox", ImGUIHelpers.Pointer(ref open), ToolboxFlags);

            this.UndoRedoButtons();
            ImguiNative.igSameLine(0, -1);
            this.VerticalSeparator();
            ImguiNative.igSameLine(0, -1);
            this.SelectionButtons();
            ImguiNative.igSameLine(0, -1);
            this.VerticalSeparator();
            ImguiNative.igSameLine(0, -1);
            // May open the measurement toolbox as a separate window while this one is still begun.
            // ImGui keeps a stack of windows, so that inner Begin/End pair closes before the End
            // call below.
            this.MeasurementButtons();
            ImguiNative.igSameLine(0, -1);
            this.VerticalSeparator();
            ImguiNative.igSameLine(0, -1);
            this.ManipulationButtons();

            ImguiNative.igEnd();
        }

        /// <summary>
        /// Resets every mode the bar controls. Selection is turned off, all rulers are turned off,
        /// cursor raycasting is turned off, splat selection highlighting is turned off, the view of
        /// selected points is turned off, and the manipulator is set to no operation. Tool buttons
        /// call this first so that modes do not stack.
        /// </summary>
        private void DisableOptions()
        {
            this.IsSelectionEnabled = false;

            this.linearMeasureDrawable.IsMeasuringEnabled = false;
            this.areaMeasureDrawable.IsMeasuringEnabled = false;
            this.volumeMeasureDrawable.IsMeasuringEnabled = false;
            this.raycastOnCloud.RaycastOnMousePosition = false;

            foreach (var entity in this.sceneManager.GetGaussianSplatsEntities())
            {
                // Turns off selection rendering in the splat scene of each Gaussian-splat entity
                // the scene manager returns.
                var gaussianSplatRenderer = entity.FindComponent<GSplatMesh>();
                gaussianSplatRenderer.GSplatScene.RenderSelection = false;
            }

            this.pointDataManager.ViewSelectedPoints = false;

            this.genericManipulator.SetNoOperation();
        }

        /// <summary>
        /// Counterpart to the splat part of DisableOptions. It also sets wasSelectionEnabled, so
        /// the transition check in Update does not call it again on the next frame.
        /// </summary>
        private void EnableSelection()
        {
            foreach (var entity in this.sceneManager.GetGaussianSplatsEntities())
            {
                var gaussianSplatRenderer = entity.FindComponent<GSplatMesh>();
                gaussianSplatRenderer.GSplatScene.RenderSelection = true;
            }
            this.IsSelectionEnabled = true;
            this.wasSelectionEnabled = true;
        }

        /// <summary>
        /// The pointer button clears the current tool, while translate, rotate and scale need an
        /// entity to be selected.
        /// </summary>
        private void ManipulationButtons()
        {
            // The pointer is highlighted only when nothing else is active: no selection mode, no
            // selected entity and no ruler measuring.
            bool isManipulationDisabled = !this.IsSelectionEnabled &&
                                          this.sceneManager.SelectedEntity == null &&
                                          !this.linearMeasureDrawable.IsMeasuringEnabled &&
                                          !this.areaMeasureDrawable.IsMeasuringEnabled &&
                                          !this.volumeMeasureDrawable.IsMeasuringEnabled;

            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, isManipulationDisabled ? Style.AccentColor : Vector4.Zero);
            if (ImguiNative.igImageButton("##Pointer", this.pointerTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                // Clearing every option and the selected entity returns the app to plain
                // navigation with nothing highlighted.
                this.DisableOptions();
                this.sceneManager.SelectedEntity = null;
            }
            ImguiNative.igPopStyleColor(1);

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Pointer");
            }

            ImguiNative.igSameLine(0, -1);
            // Disables all three transform buttons together until the EndDisabled call at the end
            // of this method.
            ImguiNative.igBeginDisabled(this.sceneManager.SelectedEntity == null);

            // The highlight needs both an active manipulator and this operation being the chosen
            // one.
            bool isTranslationEnabled = this.genericManipulator.IsManipulationEnabled && this.genericManipulator.IsTranslationEnabled;
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, isTranslationEnabled ? Style.AccentColor : Vector4.Zero);
            if (ImguiNative.igImageButton("##Translate", this.translateTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                // DisableOptions first sets the manipulator to no operation, so the call that
                // follows is what picks translation.
                this.DisableOptions();
                this.genericManipulator.SetTranslationOperation();
            }

            ImguiNative.igPopStyleColor(1);

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Translate");
            }

            ImguiNative.igSameLine(0, -1);

            bool isRotationEnabled = this.genericManipulator.IsManipulationEnabled && this.genericManipulator.IsRotationEnabled;
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, isRotationEnabled ? Style.AccentColor : Vector4.Zero);
            if (ImguiNative.igImageButton("##Rotate", this.rotateTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.DisableOptions();
                this.genericManipulator.SetRotationOperation();
            }

            ImguiNative.igPopStyleColor(1);

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Rotate");
            }

            ImguiNative.igSameLine(0, -1);

            bool isScaleEnabled = this.genericManipulator.IsManipulationEnabled && this.genericManipulator.IsScalingEnabled;
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, isScaleEnabled ? Style.AccentColor : Vector4.Zero);
            if (ImguiNative.igImageButton("##Scale", this.scaleTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.DisableOptions();
                this.genericManipulator.SetScalingOperation();
            }

            ImguiNative.igPopStyleColor(1);

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Scale");
            }

            ImguiNative.igEndDisabled();
        }

        /// <summary>
        /// Options for the current selection mode, drawn above the primary bar. Its bottom sits at
        /// the display height minus 20, 60 and 10; on a 1080-pixel display that is 990, which is 70
        /// pixels above the primary bar's bottom.
        /// </summary>
        private unsafe void SecondaryToolBox(KeyboardDispatcher keyboard)
        {
            Vector2 displaySize = ImGuiUtils.GetIODisplaySize();
            const int height = 60;

            ImguiNative.igSetNextWindowPos(
                new Vector2(displaySize.X / 2, displaySize.Y - Margin - height - 10),
                ImGuiCond.Always,
                Pivot);

            bool open = true;
            ImguiNative.igBegin("SecondaryToolBox", ImGUIHelpers.Pointer(ref open), ToolboxFlags);

            // Cube and sphere modes hide the select/unselect toggle and skip reading its U
            // shortcut.
            if (!this.selectionSystem.IsCubeEnabled && !this.selectionSystem.IsSphereEnabled)
            {
                ButtonState keyUstate = keyboard.ReadKeyState(Keys.U);
                this.SelectingUnselectingButton(keyUstate);
            }

            ImguiNative.igSameLine(0, -1);

            // The Delete key state is read every frame and passed in, so the shortcut and the
            // button share one path.
            ButtonState deletePressedButton = keyboard.ReadKeyState(Keys.Delete);
            this.DeleteButton(deletePressedButton);

            var mouse = this.graphicsPresenter.FocusedDisplay?.MouseDispatcher;

            // Mode-specific controls. Only one branch runs, checked in this order: brush,
            // rectangle, then sphere or cube.
            if (this.selectionSystem.IsBrushEnabled)
            {
                ImguiNative.igSameLine(0, -1);
                this.BrushRadiusSlider(keyboard, mouse);
            }
            else if (this.selectionSystem.IsRectangleEnabled)
            {
                // Rectangle mode adds no widget and only tracks the mouse drag.
                this.HandleRectangleSelection(mouse);
            }
            else if (this.selectionSystem.IsSphereEnabled || this.selectionSystem.IsCubeEnabled)
            {
                ImguiNative.igSameLine(0, -1);

                // Sphere and cube selections run on demand. StartPointSelection is called before
                // SelectPoints, the same order used when a rectangle is released.
                if (ImguiNative.igButton("Select", StrechWidthFixedHeightSize))
                {
                    this.selectionSystem.StartPointSelection();
                    this.selectionSystem.SelectPoints();
                }
            }

            ImguiNative.igSameLine(0, -1);
            this.VerticalSeparator();
            ImguiNative.igSameLine(0, -1);
            // The label combo and button are always shown but stay disabled unless the selected
            // entity is a point cloud that has labels.
            this.SelectionLabelling();

            ImguiNative.igEnd();
        }

        /// <summary>
        /// Calls only igSpacing. Between the SameLine calls around it, this separates button groups
        /// with space rather than a drawn line.
        /// </summary>
        private void VerticalSeparator()
        {
            ImguiNative.igSpacing();
        }

        /// <summary>
        /// Each button is disabled while the undo service has nothing to undo or redo. The tooltips
        /// mention Ctrl+Z and Ctrl+Y, but this method handles only clicks.
        /// </summary>
        private void UndoRedoButtons()
        {
            ImguiNative.igBeginDisabled(!this.undoService.CanUndo);
            if (ImguiNative.igImageButton("##Undo", this.undoTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.undoService.Undo();
            }
            ImguiNative.igEndDisabled();

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Undo (Ctrl+Z)");
            }

            ImguiNative.igSameLine(0, -1);

            ImguiNative.igBeginDisabled(!this.undoService.CanRedo);
            // With uv0 at (1,0) and uv1 at (0,1), the undo icon is sampled from right to left, so
            // it is drawn mirrored horizontally as a redo arrow.
            if (ImguiNative.igImageButton("##Redo", this.undoTextureId, Style.ImageButtonSize, Vector2.UnitX, Vector2.UnitY, this.iconBackgroundColor, Vector4.One))
            {
                this.undoService.Redo();
            }
            ImguiNative.igEndDisabled();

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Redo (Ctrl+Y)");
            }
        }

        /// <summary>
        /// Rulers need something to measure: at least one point cloud, Gaussian splat or IFC model.
        /// </summary>
        private void MeasurementButtons()
        {
            var hasPointClouds = this.sceneManager.PointCloudCount > 0 || this.sceneManager.GaussianSplatCount > 0 || this.sceneManager.IFCModelCount != 0;

            // If the last model that could be measured has been removed, an active ruler is
            // switched off before the buttons are drawn disabled.
            if (this.linearMeasureDrawable.IsMeasuringEnabled && !hasPointClouds)
            {
                this.linearMeasureDrawable.IsMeasuringEnabled = false;
            }

            if (this.areaMeasureDrawable.IsMeasuringEnabled && !hasPointClouds)
            {
                this.areaMeasureDrawable.IsMeasuringEnabled = false;
            }

            if (this.volumeMeasureDrawable.IsMeasuringEnabled && !hasPointClouds)
            {
                this.volumeMeasureDrawable.IsMeasuringEnabled = false;
            }

            ImguiNative.igBeginDisabled(!hasPointClouds);
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, this.linearMeasureDrawable.IsMeasuringEnabled ? Style.AccentColor : Vector4.Zero);
            if (ImguiNative.igImageButton("##LineRuler", this.lineRuleTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.DisableOptions();
                // Raycasting at the mouse position supplies the point the ruler places on the
                // model under the cursor.
                this.linearMeasureDrawable.IsMeasuringEnabled = true;
                this.raycastOnCloud.RaycastOnMousePosition = true;
                this.raycastOnCloud.IsEnabled = this.linearMeasureDrawable.IsMeasuringEnabled;
            }

            ImguiNative.igPopStyleColor(1);
            ImguiNative.igEndDisabled();

            // AllowWhenDisabled keeps the tooltip showing even when no model is loaded and the
            // button is greyed out.
            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.AllowWhenDisabled))
            {
                ImguiNative.igSetTooltip("Linear measure ruler");
            }

            ImguiNative.igSameLine(0, -1);

            ImguiNative.igBeginDisabled(!hasPointClouds);
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, this.areaMeasureDrawable.IsMeasuringEnabled ? Style.AccentColor : Vector4.Zero);
            // The UnitX and UnitY UVs draw this icon mirrored horizontally, as with the volume
            // icon below.
            if (ImguiNative.igImageButton("##AreaRuler", this.areaRuleTextureId, Style.ImageButtonSize, Vector2.UnitX, Vector2.UnitY, this.iconBackgroundColor, Vector4.One))
            {
                this.DisableOptions();
                this.areaMeasureDrawable.IsMeasuringEnabled = true;
                this.raycastOnCloud.RaycastOnMousePosition = true;
                this.raycastOnCloud.IsEnabled = this.areaMeasureDrawable.IsMeasuringEnabled;
            }

            ImguiNative.igPopStyleColor(1);
            ImguiNative.igEndDisabled();

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.AllowWhenDisabled))
            {
                ImguiNative.igSetTooltip("Area measure ruler");
            }

            ImguiNative.igSameLine(0, -1);

            ImguiNative.igBeginDisabled(!hasPointClouds);
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, this.volumeMeasureDrawable.IsMeasuringEnabled ? Style.AccentColor : Vector4.Zero);
            if (ImguiNative.igImageButton("##VolumeRuler", this.volumeRuleTextureId, Style.ImageButtonSize, Vector2.UnitX, Vector2.UnitY, this.iconBackgroundColor, Vector4.One))
            {
                this.DisableOptions();
                // DisableOptions has just set this to false, so the negation always yields true
                // here, which matches the other two rulers.
                this.volumeMeasureDrawable.IsMeasuringEnabled = !this.volumeMeasureDrawable.IsMeasuringEnabled;
                this.raycastOnCloud.RaycastOnMousePosition = true;
                this.raycastOnCloud.IsEnabled = this.volumeMeasureDrawable.IsMeasuringEnabled;
            }

            ImguiNative.igPopStyleColor(1);
            ImguiNative.igEndDisabled();

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.AllowWhenDisabled))
            {
                ImguiNative.igSetTooltip("Volume measure ruler");
            }

            // Read after the buttons, so a ruler chosen on this frame gets mouse handling right
            // away.
            var mouse = this.graphicsPresenter.FocusedDisplay?.MouseDispatcher;

            if (this.linearMeasureDrawable.IsMeasuringEnabled || this.areaMeasureDrawable.IsMeasuringEnabled || this.volumeMeasureDrawable.IsMeasuringEnabled)
            {
                // Routes clicks to the active ruler and draws the reset and units toolbox for it.
                this.HandleRulerSelection(mouse);
                this.SecondaryMeasurementToolBox();
            }
        }

        /// <summary>
        /// Uses the same position as the selection toolbox. Each button acts on the first active
        /// ruler, checked in the order linear, area, volume.
        /// </summary>
        private unsafe void SecondaryMeasurementToolBox()
        {
            Vector2 displaySize = ImGuiUtils.GetIODisplaySize();
            const int height = 60;

            ImguiNative.igSetNextWindowPos(
                new Vector2(displaySize.X / 2, displaySize.Y - Margin - height - 10),
                ImGuiCond.Always,
                Pivot);

            bool open = true;
            ImguiNative.igBegin("SecondaryMeasurementToolBox", ImGUIHelpers.Pointer(ref open), ToolboxFlags);

            // Uses the same ##Delete id as the selection delete button, but ImGui scopes ids per
            // window, so the two do not clash.
            if (ImguiNative.igImageButton("##Delete", this.deleteTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                if (this.linearMeasureDrawable.IsMeasuringEnabled)
                {
                    this.linearMeasureDrawable.ResetMeasure();
                }
                else if (this.areaMeasureDrawable.IsMeasuringEnabled)
                {
                    this.areaMeasureDrawable.ResetMeasure();
                }
                else if (this.volumeMeasureDrawable.IsMeasuringEnabled)
                {
                    this.volumeMeasureDrawable.ResetMeasure();
                }
            }

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.AllowWhenDisabled))
            {
                ImguiNative.igSetTooltip("Reset measure");
            }

            ImguiNative.igSameLine(0, -1);
            this.VerticalSeparator();
            ImguiNative.igSameLine(0, -1);

            // Unit changes are left to each drawable; this button only sends the request to the
            // active one.
            if (ImguiNative.igImageButton("##ChangeMeasureUnits", this.measureTapeTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                if (this.linearMeasureDrawable.IsMeasuringEnabled)
                {
                    this.linearMeasureDrawable.ChangeUnit();
                }
                else if (this.areaMeasureDrawable.IsMeasuringEnabled)
                {
                    this.areaMeasureDrawable.ChangeUnit();
                }
                else if (this.volumeMeasureDrawable.IsMeasuringEnabled)
                {
                    this.volumeMeasureDrawable.ChangeUnit();
                }
            }

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.AllowWhenDisabled))
            {
                ImguiNative.igSetTooltip("Change units");
            }

            ImguiNative.igEnd();
        }

        /// <summary>
        /// Maps the left button's states onto the active ruler. Pressing, the first frame down,
        /// places a point; Pressed, held down, is reported while held; Releasing, the first frame
        /// up, ends it. Each step is skipped while ImGui wants the mouse, so clicks on the toolbars
        /// do not reach the ruler.
        /// </summary>
        private unsafe void HandleRulerSelection(MouseDispatcher mouse)
        {
            ButtonState leftButtonState = mouse.ReadButtonState(MouseButtons.Left);
            if (leftButtonState == ButtonState.Pressing && ImguiNative.igGetIO_Nil()->WantCaptureMouse == 0)
            {
                if (this.linearMeasureDrawable.IsMeasuringEnabled)
                {
                    this.linearMeasureDrawable.PlacePoint();
                }
                else if (this.areaMeasureDrawable.IsMeasuringEnabled)
                {
                    this.areaMeasureDrawable.PlacePoint();
                }
                else if (this.volumeMeasureDrawable.IsMeasuringEnabled)
                {
                    this.volumeMeasureDrawable.PlacePoint();
                }
            }

            if (leftButtonState == ButtonState.Pressed && ImguiNative.igGetIO_Nil()->WantCaptureMouse == 0)
            {
                if (this.linearMeasureDrawable.IsMeasuringEnabled)
                {
                    this.linearMeasureDrawable.MousePressing();
                }
                else if (this.areaMeasureDrawable.IsMeasuringEnabled)
                {
                    this.areaMeasureDrawable.MousePressing();
                }
                else if (this.volumeMeasureDrawable.IsMeasuringEnabled)
                {
                    this.volumeMeasureDrawable.MousePressing();
                }
            }

            if (leftButtonState == ButtonState.Releasing && ImguiNative.igGetIO_Nil()->WantCaptureMouse == 0)
            {
                if (this.linearMeasureDrawable.IsMeasuringEnabled)
                {
                    this.linearMeasureDrawable.MouseReleased();
                }
                else if (this.areaMeasureDrawable.IsMeasuringEnabled)
                {
                    this.areaMeasureDrawable.MouseReleased();
                }
                else if (this.volumeMeasureDrawable.IsMeasuringEnabled)
                {
                    this.volumeMeasureDrawable.MouseReleased();
                }
            }
        }

        /// <summary>
        /// Builds the screen rectangle from a drag. A press sets both corners to the cursor,
        /// movement while the button is held moves the second corner, and release runs the
        /// selection over the rectangle.
        /// </summary>
        private unsafe void HandleRectangleSelection(MouseDispatcher mouse)
        {
            ButtonState leftButtonState = mouse.ReadButtonState(MouseButtons.Left);
            if (leftButtonState == ButtonState.Pressing && ImguiNative.igGetIO_Nil()->WantCaptureMouse == 0)
            {
                this.selectionSystem.InitialCursorPixel =
                    this.selectionSystem.CurrentCursorPixel = mouse.Position;
            }

            // The corner is updated only on frames where the mouse actually moved while the button
            // was held.
            if (!mouse.PositionDelta.Equals(Point.Zero) &&
                leftButtonState == ButtonState.Pressed &&
                ImguiNative.igGetIO_Nil()->WantCaptureMouse == 0)
            {
                this.selectionSystem.CurrentCursorPixel = mouse.Position;
            }

            if (leftButtonState == ButtonState.Releasing && ImguiNative.igGetIO_Nil()->WantCaptureMouse == 0)
            {
                this.selectionSystem.StartPointSelection();
                this.selectionSystem.SelectPoints();
            }

            // While the button is up, the start corner is collapsed onto the current one, so the
            // rectangle has zero size until the next press.
            if (leftButtonState == ButtonState.Released)
            {
                this.selectionSystem.InitialCursorPixel = this.selectionSystem.CurrentCursorPixel;
            }
        }

        /// <summary>
        /// Shows the radius slider and drives brush painting. Holding left Ctrl while moving the
        /// mouse resizes the brush: 20 pixels of vertical movement add 0.2, and 0.05 is applied as
        /// the lower limit.
        /// </summary>
        private unsafe void BrushRadiusSlider(KeyboardDispatcher keyboard, MouseDispatcher mouse)
        {
            // Copied into a local because the slider needs a pointer. The value is written back
            // after the slider on every frame, whether or not it changed.
            float radiusSlider = this.selectionSystem.Radius;
            // Moves the slider 5 pixels down within the row.
            ImguiNative.igSetCursorPosY(ImguiNative.igGetCursorPosY() + 5);
            ImguiNative.igSliderFloat("Radius", &radiusSlider, 0.05f, 10f, "%.2f", ImGuiSliderFlags.ImGuiSliderFlags_AlwaysClamp);
            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Ctrl+click over the slider enables keyboard editing");
            }
            this.selectionSystem.Radius = radiusSlider;

            if (keyboard.ReadKeyState(Keys.LeftControl) == ButtonState.Pressed)
            {
                this.selectionSystem.Radius += mouse.PositionDelta.Y * 0.01f;
                if (this.selectionSystem.Radius < 0.05f)
                {
                    this.selectionSystem.Radius = 0.05f;
                }
            }

            // The brush position follows the cursor even while the button is up.
            if (!mouse.PositionDelta.Equals(Point.Zero))
            {
                this.selectionSystem.CurrentCursorPixel = mouse.Position;
            }

            var leftMouseButton = mouse.ReadButtonState(MouseButtons.Left);
            // The first pressed frame starts a selection pass, and every held frame then calls
            // SelectPoints, so dragging paints continuously. Both steps are skipped while ImGui
            // wants the mouse.
            if (leftMouseButton == ButtonState.Pressing && ImguiNative.igGetIO_Nil()->WantCaptureMouse == 0)
            {
                this.selectionSystem.StartPointSelection();
            }

            if (leftMouseButton == ButtonState.Pressed && ImguiNative.igGetIO_Nil()->WantCaptureMouse == 0)
            {
                this.selectionSystem.SelectPoints();
            }
        }

        /// <summary>
        /// Selection modes need a point cloud or a Gaussian splat. Unlike the rulers, IFC models
        /// alone do not count here.
        /// </summary>
        private void SelectionButtons()
        {
            // Turning selection off once the last cloud is gone stops Update from drawing the
            // secondary toolbox.
            if (this.IsSelectionEnabled && this.sceneManager.PointCloudCount == 0 && this.sceneManager.GaussianSplatCount == 0)
            {
                this.IsSelectionEnabled = false;
            }

            ImguiNative.igBeginDisabled(this.sceneManager.PointCloudCount == 0 && this.sceneManager.GaussianSplatCount == 0);

            bool isRectangleEnabled = this.IsSelectionEnabled && this.selectionSystem.IsRectangleEnabled;
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, isRectangleEnabled ? Style.AccentColor : Vector4.Zero);
            if (ImguiNative.igImageButton("##RectangleSelection", this.rectangleSelectionTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                // DisableOptions turns selection off and EnableSelection turns it back on. This
                // clears rulers and the manipulator and turns splat highlighting on; the mode is
                // set last.
                this.DisableOptions();
                this.EnableSelection();
                this.selectionSystem.SetRectangleMode();
            }
            ImguiNative.igPopStyleColor(1);

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Rectangle selection");
            }

            ImguiNative.igSameLine(0, -1);

            bool isBrushEnabled = this.IsSelectionEnabled && this.selectionSystem.IsBrushEnabled;
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, isBrushEnabled ? Style.AccentColor : Vector4.Zero);
            if (ImguiNative.igImageButton("##BrushSelection", this.brushSelectionTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.DisableOptions();
                // Brush mode also needs raycasting at the mouse position. It is set after
                // DisableOptions, which would otherwise clear it.
                this.raycastOnCloud.RaycastOnMousePosition = true;
                this.EnableSelection();
                this.selectionSystem.SetBrushMode();
            }
            ImguiNative.igPopStyleColor(1);

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Brush selection");
            }

            bool isCubeEnabled = this.IsSelectionEnabled && this.selectionSystem.IsCubeEnabled;
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, isCubeEnabled ? Style.AccentColor : Vector4.Zero);
            ImguiNative.igSameLine(0, -1);
            if (ImguiNative.igImageButton("##CubeSelection", this.cubeSelectionTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.DisableOptions();
                this.EnableSelection();
                this.selectionSystem.SetCubeMode();
            }
            ImguiNative.igPopStyleColor(1);

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Cube selection");
            }

            bool isSphereEnabled = this.IsSelectionEnabled && this.selectionSystem.IsSphereEnabled;
            ImguiNative.igPushStyleColor_Vec4(ImGuiCol.ImGuiCol_Button, isSphereEnabled ? Style.AccentColor : Vector4.Zero);
            ImguiNative.igSameLine(0, -1);
            if (ImguiNative.igImageButton("##SphereSelection", this.sphereSelectionTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.DisableOptions();
                this.EnableSelection();
                this.selectionSystem.SetSphereMode();
            }
            ImguiNative.igPopStyleColor(1);

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Sphere selection");
            }

            ImguiNative.igEndDisabled();
        }

        /// <summary>
        /// Toggles between adding to and removing from the selection; the icon shows the current
        /// direction.
        /// </summary>
        private unsafe void SelectingUnselectingButton(ButtonState pressButton)
        {
            // The shortcut fires once per key press, on the Pressing state, and is ignored while
            // an ImGui text field has focus.
            bool isShortcutPressed = pressButton == ButtonState.Pressing && ImguiNative.igGetIO_Nil()->WantTextInput == 0;

            var icon = this.selectionSystem.Selecting ? this.selectTextureId : this.unselectTextureId;
            // The U shortcut counts only while selection is on; a click on the button toggles the
            // mode as well.
            if ((this.IsSelectionEnabled && isShortcutPressed) ||
                ImguiNative.igImageButton("##SelectUnselect", icon, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.selectionSystem.SwitchSelection();
            }

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("U: Change selection");
            }
        }

        private unsafe void DeleteButton(ButtonState pressDeleteButton)
        {
            // Like the U shortcut, the Delete key fires once per press and not while ImGui is
            // taking text input.
            bool isShortcutPressed = pressDeleteButton == ButtonState.Pressing && ImguiNative.igGetIO_Nil()->WantTextInput == 0;

            // Deletion runs on a pending request from other code, on the Delete key or on a click.
            // The request and the key count only while selection is on.
            if ((this.IsSelectionEnabled && (this.IsDeleteRequested || isShortcutPressed)) ||
                ImguiNative.igImageButton("##Delete", this.deleteTextureId, Style.ImageButtonSize, Vector2.Zero, Vector2.One, this.iconBackgroundColor, Vector4.One))
            {
                this.IsDeleteRequested = false;
                this.selectionSystem.DeleteSelection();
            }

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None))
            {
                ImguiNative.igSetTooltip("Delete selection (Del)");
            }
        }

        /// <summary>
        /// Applies the label chosen in the combo to the points of the point cloud selected in the
        /// scene manager.
        /// </summary>
        private void SelectionLabelling()
        {
            var pointCloudDrawable = this.sceneManager.SelectedEntity?.FindComponent<PointCloudDrawable>();
            bool disableGuiElements = pointCloudDrawable == null;
            // The short-circuit order means Labels is read only when a drawable exists.
            disableGuiElements = disableGuiElements || pointCloudDrawable.Labels == null || pointCloudDrawable.Labels.Length == 0;

            ImguiNative.igBeginDisabled(disableGuiElements);
            ImguiNative.igSetCursorPosY(ImguiNative.igGetCursorPosY() + 5);
            // An empty list is passed while disabled, so the combo has no items to show.
            ImGuiUtils.Combo("##Label", ref this.selectRange.LabelId, disableGuiElements ? Array.Empty<string>() : pointCloudDrawable.Labels, 10);
            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.AllowWhenDisabled) && disableGuiElements)
            {
                ImguiNative.igSetTooltip("Select any cloud with labels from the Scene Manager");
            }

            ImguiNative.igSameLine(0, -1);
            if (ImguiNative.igButton("Set label", StrechWidthFixedHeightSize))
            {
                // The range starts at the cloud's buffer offset and spans its point count. For
                // example, an offset of 1000 with 500 points gives a start of 1000 and an end of
                // 1500.
                this.selectRange.StartIndex = pointCloudDrawable.BufferOffset;
                this.selectRange.EndIndex = pointCloudDrawable.BufferOffset + pointCloudDrawable.NumPoints;
                this.selectionSystem.LabelPoints(this.selectRange);
            }

            if (ImguiNative.igIsItemHovered(ImGuiHoveredFlags.AllowWhenDisabled) && disableGuiElements)
            {
                ImguiNative.igSetTooltip("Select any cloud with labels from the Scene Manager");
            }
            ImguiNative.igEndDisabled();
        }

        /// <summary>
        /// True while any ruler is measuring or brush selection is active. Update copies changes of
        /// this value into the adaptive far plane.
        /// </summary>
        private bool IsPrecisionModeNeeded()
        {
            bool measureDrawableEnabled = this.linearMeasureDrawable.IsMeasuringEnabled ||
                                         this.areaMeasureDrawable.IsMeasuringEnabled ||
                                         this.volumeMeasureDrawable.IsMeasuringEnabled;
            bool brushSelectionEnabled = this.selectionSystem.IsEnabled && this.selectionSystem.IsBrushEnabled;

            return measureDrawableEnabled || brushSelectionEnabled;
        }
    }
}
