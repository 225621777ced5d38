/*
 * Lets the user translate, rotate or scale the selected entity with an ImGuizmo gizmo, and records
 * each finished drag as an undoable ManipulationCommand. The Set*Operation methods choose the
 * operation and enable the behavior, and SetNoOperation disables it. Each Update takes the target
 * from the scene's selected entity. When a left press starts over the gizmo, it saves position,
 * orientation and scale, then draws the gizmo. On release it hands the saved and current values to
 * the undo service. Pressing R resets the target's world transform to identity unless ImGui wants
 * text input.
 */
using Evergine.Bindings.Imgui;
using Evergine.Bindings.Imguizmo;
using Evergine.Common.Input;
using Evergine.Common.Input.Keyboard;
using Evergine.Common.Input.Mouse;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using Evergine.UI;
using Typhoon.Features.Undo;
using static Typhoon.Features.UI.ImGuiUtils;

namespace Typhoon.Features.Manipulation;

public class GenericManipulator : Behavior
{
    public GenericManipulator()
    {
        this.operation = OPERATION.TRANSLATE;
        // The behavior starts disabled, so no gizmo appears until one of the Set*Operation methods
        // is called.
        this.IsEnabled = false;
    }

    [BindSceneManager(isRequired: true)]
    private SceneEntitiesManager sceneManager = null!;

    [BindService]
    private UndoService undoService = null!;

    private Transform3D? targetTransform;
    private OPERATION operation;
    /// <summary>
    /// Set from a left press over the gizmo until the left button reads Released, so each drag
    /// yields exactly one undo command.
    /// </summary>
    private bool isManipulationInProgress;

    private Vector3 previousPosition;
    private Quaternion previousOrientation;
    private Vector3 previousScale;

    public bool IsManipulationEnabled => this.targetTransform is not null;

    public bool IsTranslationEnabled => this.operation == OPERATION.TRANSLATE;

    public bool IsRotationEnabled => this.operation == OPERATION.ROTATE;

    public bool IsScalingEnabled => this.operation == OPERATION.SCALE;

    public void SetTranslationOperation()
    {
        this.operation = OPERATION.TRANSLATE;
        this.IsEnabled = true;
    }

    public void SetRotationOperation()
    {
        this.operation = OPERATION.ROTATE;
        this.IsEnabled = true;
    }

    public void SetScalingOperation()
    {
        this.operation = OPERATION.SCALE;
        this.IsEnabled = true;
    }

    /// <summary>
    /// Clearing the target also makes IsManipulationEnabled false.
    /// </summary>
    public void SetNoOperation()
    {
        this.IsEnabled = false;
        this.targetTransform = null;
    }

    protected override void Update(TimeSpan gameTime)
    {
        // With no selection the behavior disables itself, so an operation has to be chosen again
        // after the next selection.
        if (this.sceneManager.SelectedEntity is null)
        {
            this.IsEnabled = false;
            this.targetTransform = null;
            return;
        }

        this.targetTransform = this.sceneManager.SelectedEntity.FindComponent<Transform3D>();

        var camera = Managers.RenderManager.ActiveCamera3D;
        var keyboard = camera.Display.KeyboardDispatcher;

        unsafe
        {
            var io = ImguiNative.igGetIO_Nil();
            // WantTextInput is nonzero while an ImGui text field has focus; this check keeps
            // typing R into a field from resetting the entity.
            if (keyboard.ReadKeyState(Keys.R) == ButtonState.Pressed && io->WantTextInput == 0)
            {
                // This reset is applied directly to the transform, without creating an undo
                // command.
                this.targetTransform.WorldTransform = Matrix4x4.Identity;
            }
        }

        var mouse = camera.Display.MouseDispatcher;
        // Pressing is the first frame of the press. ImGuizmo_IsOver is queried before this frame's
        // ShowGizmo, so it reflects the gizmo drawn in the previous frame.
        if (mouse.ReadButtonState(MouseButtons.Left) == ButtonState.Pressing &&
            ImguizmoNative.ImGuizmo_IsOver_Nil())
        {
            // Gizmo Manipulation was started
            this.isManipulationInProgress = true;
            // These saved values become the "previous" half of the undo command built when the
            // button is released.
            this.previousPosition = this.targetTransform.Position;
            this.previousOrientation = this.targetTransform.Orientation;
            this.previousScale = this.targetTransform.Scale;
        }

        this.ShowGizmo(camera);

        if (this.isManipulationInProgress &&
            mouse.ReadButtonState(MouseButtons.Left) == ButtonState.Released)
        {
            this.isManipulationInProgress = false;
            var manipulationFinished = new ManipulationCommand(this.targetTransform!, this.previousPosition, this.previousOrientation, this.previousScale, this.targetTransform!.Position, this.targetTransform.Orientation, this.targetTransform.Scale);
            this.undoService.Do(manipulationFinished);
        }
    }

    private unsafe void ShowGizmo(Camera3D camera)
    {
        Matrix4x4 view = camera.View;
        // View and projection are copied into locals so their addresses can be passed to the
        // native call.
        float* pView = view.Pointer();
        Matrix4x4 projection = camera.Projection;
        float* pProjection = projection.Pointer();
        // The gizmo edits the world transform in place. The result is written back every frame,
        // changed or not.
        Matrix4x4 matrix = this.targetTransform!.WorldTransform;
        float* pMatrix = matrix.Pointer();
        var displaySize = GetIODisplaySize();
        ImguizmoNative.ImGuizmo_SetRect(0, 0, displaySize.X, displaySize.Y);
        // LOCAL mode aligns the gizmo axes with the object's own orientation. Manipulate returns
        // true only on frames where the user changed the matrix.
        if (ImguizmoNative.ImGuizmo_Manipulate(pView, pProjection, this.operation, MODE.LOCAL, pMatrix, null, null, null, null))
        {
            // Copies the translation, rotation and scale of the edited matrix into the transform's
            // separate properties.
            this.targetTransform.Position = matrix.Translation;
            this.targetTransform.Orientation = matrix.Orientation;
            this.targetTransform.Scale = matrix.Scale;
        }

        this.targetTransform.WorldTransform = matrix;
    }
}
