/*
 * Writes one colour into an ImGui style's colour table, either by ImGuiCol name through Set or by
 * raw integer index through SetRaw.
 */
using Evergine.Bindings.Imgui;
using Evergine.Mathematics;

namespace Typhoon.Features.UI
{
    internal static partial class Style
    {
        private static unsafe void Set(ImGuiStyle* style, ImGuiCol color, Vector4 value)
        {
            SetRaw(style, (int)color, value);
        }

        private static unsafe void SetRaw(ImGuiStyle* style, int index, Vector4 value)
        {
            style->Colors[index] = value;
        }
    }
}
