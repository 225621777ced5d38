// Plain stand-in: the ImGuizmo calls the callers make; no gizmo is drawn or dragged (no served package offers ImGuizmo), so the matrices handed in are never changed.
using Evergine.Mathematics;

namespace Evergine.Bindings.Imguizmo
{
    /// <summary>
    /// Gizmo operations; the values of the ImGuizmo C API.
    /// </summary>
    [Flags]
    public enum OPERATION
    {
        TRANSLATE = 7,
        ROTATE = 120,
        SCALE = 896,
        BOUNDS = 1024,
    }

    /// <summary>
    /// The space a gizmo works in.
    /// </summary>
    public enum MODE
    {
        LOCAL = 0,
        WORLD = 1,
    }

    /// <summary>
    /// The ImGuizmo C API as the callers use it. The stand-in draws nothing: the cursor is never
    /// over a gizmo and no manipulation ever happens.
    /// </summary>
    public static unsafe class ImguizmoNative
    {
        public static void ImGuizmo_SetRect(float x, float y, float width, float height)
        {
        }

        public static void ImGuizmo_SetOrthographic(bool isOrthographic)
        {
        }

        public static bool ImGuizmo_IsOver_Nil() => false;

        public static bool ImGuizmo_Manipulate(float* view, float* projection, OPERATION operation, MODE mode, float* matrix, float* deltaMatrix, float* snap, float* localBounds, float* boundsSnap) => false;

        public static void ImGuizmo_ViewManipulate_Float(float* view, float length, Vector2 position, Vector2 size, uint backgroundColor)
        {
        }
    }
}
