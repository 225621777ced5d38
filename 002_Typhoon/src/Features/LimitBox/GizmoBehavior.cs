/*
 * Each frame in which the limit box component is in the LimitBoxWithHandlers state, shows an
 * ImGuizmo gizmo with bounds and translate handles on the entity. The gizmo uses the active 3D
 * camera's view and projection. Whatever matrix the gizmo leaves is written back as the entity's
 * world transform.
 */
using Evergine.Bindings.Imguizmo;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Evergine.UI;
using Typhoon.Features.UI;

namespace Typhoon.Features.LimitBox;

public class GizmoBehavior : Behavior
{
    public GizmoBehavior()
        : base()
    {
        // A unit cube centred on the origin, given as minimum x, y, z followed by maximum x, y, z,
        // which ImGuizmo reads as the local bounds for its bounds handles.
        this.bounds = new float[] { -0.5f, -0.5f, -0.5f, 0.5f, 0.5f, 0.5f };
        // The two flags are combined so one gizmo offers both the bounds handles and the
        // translation arrows.
        this.operation = OPERATION.BOUNDS | OPERATION.TRANSLATE;
    }

    [BindComponent]
    private Transform3D transform = null!;

    [BindComponent]
    private LimitBoxComponent limitBoxComponent = null!;

    private Matrix4x4 view;
    private Matrix4x4 projection;
    private Matrix4x4 world;

    private readonly float[] bounds;
    private readonly OPERATION operation;

    protected override void Update(TimeSpan gameTime)
    {
        if (this.limitBoxComponent.CurrentState == LimitBoxState.LimitBoxWithHandlers)
        {
            this.ShowGizmo();
        }
    }

    private unsafe void ShowGizmo()
    {
        var displaySize = ImGuiUtils.GetIODisplaySize();
        // The gizmo's viewport spans the whole ImGui display, starting at its top-left corner.
        ImguizmoNative.ImGuizmo_SetRect(0, 0, displaySize.X, displaySize.Y);

        Camera3D camera = this.Managers.RenderManager.ActiveCamera3D;

        this.view = camera.View;
        float* pView = this.view.Pointer();

        this.projection = camera.Projection;
        float* pProjection = this.projection.Pointer();

        this.world = this.transform!.WorldTransform;

        float* pWorld = this.world.Pointer();

        // fixed pins the bounds array, so the garbage collector cannot move it while native code
        // holds the pointer.
        fixed (float* pBounds = &this.bounds[0])
        {
            ImguizmoNative.ImGuizmo_Manipulate(pView, pProjection, this.operation, MODE.WORLD, pWorld, null, null, pBounds, null);
        }
        // Assigned on every frame the gizmo is shown, whether or not the gizmo changed the matrix.
        this.transform!.WorldTransform = this.world;
    }
}
