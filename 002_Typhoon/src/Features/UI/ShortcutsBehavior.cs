/*
 * Polls the active display's keyboard every frame and maps keys to undo/redo, selection,
 * manipulator, view and limit-box actions. Each check fires on the frame a letter key goes down
 * (Pressing) while any required modifier is held (Pressed), so holding a key down triggers the
 * action once. The checks are independent and run in order, so one key press can match more than
 * one shortcut. Several actions require a selected entity or loaded point clouds or splats.
 */
using Evergine.Common.Input;
using Evergine.Common.Input.Keyboard;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System.Linq;
using Typhoon.Features.LimitBox;
using Typhoon.Features.Manipulation;
using Typhoon.Features.PointSelection;
using Typhoon.Features.Undo;

namespace Typhoon.Features.UI
{
    internal class ShortcutsBehavior : Behavior
    {
        [BindService]
        private UndoService undoService;

        [BindComponent(true, true)]
        private UILogicUnit uiLogicUnit;

        [BindSceneManager(false, true)]
        private SceneEntitiesManager sceneEntitiesManager;

        [BindComponent(true, true, BindComponentSource.Scene, "LimitBox", true)]
        private LimitBox.LimitBoxComponent limitBoxComponent;

        [BindComponent(true, true, BindComponentSource.Scene, "Manipulator", true)]
        private GenericManipulator genericManipulator;

        private KeyboardDispatcher keyboardDispatcher;

        protected override bool OnAttached()
        {
            bool attached = base.OnAttached();
            Display display = this.Managers.RenderManager.ActiveCamera3D.Display;
            // The dispatcher is taken from the active camera's display once at attach time; a
            // later change of display is not picked up.
            this.keyboardDispatcher = display.KeyboardDispatcher;
            return attached;
        }

        protected override void Update(TimeSpan gameTime)
        {
            // Ctrl+Z runs undo and Ctrl+Y runs redo. Only the left Control key is checked.
            if (this.keyboardDispatcher.ReadKeyState(Keys.LeftControl) == ButtonState.Pressed &&
                this.keyboardDispatcher.ReadKeyState(Keys.Z) == ButtonState.Pressing)
            {
                this.undoService.Undo();
            }

            if (keyboardDispatcher.ReadKeyState(Keys.LeftControl) == ButtonState.Pressed &&
                keyboardDispatcher.ReadKeyState(Keys.Y) == ButtonState.Pressing)
            {
                this.undoService.Redo();
            }

            // Selection shortcuts are enabled when at least one point cloud or Gaussian splat
            // exists.
            var hasAnyValidPointCloud = this.sceneEntitiesManager.PointCloudCount > 0 || this.sceneEntitiesManager.GaussianSplatCount != 0;

            if (keyboardDispatcher.ReadKeyState(Keys.LeftControl) == ButtonState.Pressed &&
                keyboardDispatcher.ReadKeyState(Keys.A) == ButtonState.Pressing && hasAnyValidPointCloud)
            {
                this.uiLogicUnit.PerformSelection(Mode.Select);
            }

            if (keyboardDispatcher.ReadKeyState(Keys.LeftShift) == ButtonState.Pressed &&
                keyboardDispatcher.ReadKeyState(Keys.A) == ButtonState.Pressing && hasAnyValidPointCloud)
            {
                this.uiLogicUnit.PerformSelection(Mode.Unselect);
            }

            if (keyboardDispatcher.ReadKeyState(Keys.LeftControl) == ButtonState.Pressed &&
                keyboardDispatcher.ReadKeyState(Keys.I) == ButtonState.Pressing && hasAnyValidPointCloud)
            {
                this.uiLogicUnit.PerformSelection(Mode.Invert);
            }

            var hasValidSelectedEntity = this.sceneEntitiesManager.SelectedEntity != null;

            // T, R and Y switch the manipulator to translation, rotation and scaling when an
            // entity is selected. These checks ignore modifiers, so Ctrl+Y with a selected entity
            // both redoes and switches to scaling.
            if (this.keyboardDispatcher.ReadKeyState(Keys.T) == ButtonState.Pressing && hasValidSelectedEntity)
            {
                this.genericManipulator.SetTranslationOperation();
            }

            if (this.keyboardDispatcher.ReadKeyState(Keys.R) == ButtonState.Pressing && hasValidSelectedEntity)
            {
                this.genericManipulator.SetRotationOperation();
            }

            if (this.keyboardDispatcher.ReadKeyState(Keys.Y) == ButtonState.Pressing && hasValidSelectedEntity)
            {
                this.genericManipulator.SetScalingOperation();
            }

            // V and G toggle the view mode and the grid, and need no selection.
            if (this.keyboardDispatcher.ReadKeyState(Keys.V) == ButtonState.Pressing)
            {
                this.uiLogicUnit.SwitchViewMode();
            }

            if (this.keyboardDispatcher.ReadKeyState(Keys.G) == ButtonState.Pressing)
            {
                this.uiLogicUnit.SwitchGridVisibility();
            }

            if (this.keyboardDispatcher.ReadKeyState(Keys.B) == ButtonState.Pressing && hasValidSelectedEntity)
            {
                this.uiLogicUnit.SwitchBoundingBoxVisibility();
            }

            if (this.keyboardDispatcher.ReadKeyState(Keys.C) == ButtonState.Pressing && hasValidSelectedEntity)
            {
                this.uiLogicUnit.CenterOnSelectedEntity();
            }

            // L advances the limit box state only when point clouds are loaded; Gaussian splats
            // alone do not enable it.
            if (this.keyboardDispatcher.ReadKeyState(Keys.L) == ButtonState.Pressing && this.sceneEntitiesManager.PointCloudCount != 0)
            {
                this.limitBoxComponent.NextState();
            }

            if (keyboardDispatcher.ReadKeyState(Keys.O) == ButtonState.Pressing && hasValidSelectedEntity)
            {
                this.uiLogicUnit.OrbitAroundSelectedEntity();
            }
        }
    }
}
