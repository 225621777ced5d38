// Working replacement: raw pointers to managed values for the native ImGui and ImGuizmo calls.
using System.Runtime.CompilerServices;
using Evergine.Mathematics;

namespace Evergine.UI
{
    /// <summary>
    /// Hands managed values to native calls that read or write through a pointer. The pointer is
    /// the value's own address: it is only valid while the value does not move (a local, or the
    /// field of an object during the call).
    /// </summary>
    public static unsafe class ImGUIHelpers
    {
        /// <summary>
        /// The address of a bool, as the C API's bool* (for example p_open of a window).
        /// </summary>
        public static bool* Pointer(ref bool value) => (bool*)Unsafe.AsPointer(ref value);

        /// <summary>
        /// The address of the matrix's 16 floats, in its row order M11..M44.
        /// </summary>
        public static float* Pointer(ref Matrix4x4 matrix) => (float*)Unsafe.AsPointer(ref matrix);
    }
}
