/*
 * Draws an ImGuizmo view cube in the bottom-left corner of the display and lets it rotate the
 * active 3D camera. Each frame, a copy of the camera's view matrix (its inverse world transform)
 * is passed to the gizmo by pointer, and the gizmo may rewrite it. The camera is captured once in
 * OnAttached.
 */
using Evergine.Bindings.Imgui;
using Evergine.Bindings.Imguizmo;
using Evergine.Framework;
using Evergine.Mathematics;
using Evergine.UI;

namespace Typhoon.Features.UI
{
    internal class PerspectiveCubeBehavior : Behavior
    {
        private readonly Vector2 imGuizmoSize = new Vector2(128);

        private Evergine.Framework.Graphics.Camera3D camera3D;

        protected override bool OnAttached()
        {
            bool attached = base.OnAttached();
            this.camera3D = this.Managers.RenderManager.ActiveCamera3D;
            return attached;
        }
        protected override unsafe void Update(TimeSpan gameTime)
        {
            Matrix4x4 viewMatrix = this.camera3D.Transform.WorldInverseTransform;
            var viewMatrixPtr = ImGUIHelpers.Pointer(ref viewMatrix);

            Vector2 displaySize = ImguiNative.igGetIO_Nil()->DisplaySize;
            Vector2 position = new(0, displaySize.Y - this.imGuizmoSize.Y);
            ImguizmoNative.ImGuizmo_ViewManipulate_Float(
                viewMatrixPtr,
                2.0f,
                position,
                this.imGuizmoSize,
                0x10101010);

            // The camera moves only when the gizmo changed the copy; the new view matrix is
            // inverted back into a world transform.
            if (viewMatrix != this.camera3D.Transform.WorldInverseTransform)
            {
                this.camera3D.Transform.WorldTransform = Matrix4x4.Invert(viewMatrix);
            }
        }
    }
}
