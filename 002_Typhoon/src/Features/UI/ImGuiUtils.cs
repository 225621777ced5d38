/*
 * Wraps raw ImGui native calls behind managed signatures that take `ref` variables and strings, so
 * callers never handle pointers themselves. Each wrapper either pins the caller's variable or
 * copies it into a local, passes that address to the native widget, and then writes the possibly
 * edited value back. Some wrappers return the native result and others drop it, so only the former
 * let a caller know whether the widget reported a change this frame.
 */
using System;
using System.Text;
using Evergine.Bindings.Imgui;
using Evergine.Mathematics;
using Evergine.UI;

namespace Typhoon.Features.UI
{
    internal static class ImGuiUtils
    {
        internal unsafe static bool BeginPopupModal(string name, ref bool p_open, ImGuiWindowFlags flags)
        {
            return ImguiNative.igBeginPopupModal(name, ImGUIHelpers.Pointer(ref p_open), flags);
        }

        internal unsafe static bool Checkbox(string label, ref bool v)
        {
            return ImguiNative.igCheckbox(label, ImGUIHelpers.Pointer(ref v));
        }

        internal unsafe static bool ColorEdit4(string label, ref Vector4 col, ImGuiColorEditFlags flags)
        {
            // Pinning keeps the caller's `Vector4` at a fixed address during the native call, so
            // the color editor writes straight into it, even when it is an array element.
            fixed (Vector4* colPtr = &col)
            {
                return ImguiNative.igColorEdit4(label, colPtr, flags);
            }
        }

        internal unsafe static void Combo(string label, ref int current_item, string[] items, int popup_max_height_in_items)
        {
            // The native combo writes the new selection into this local, which is then copied
            // back; its return value is discarded.
            int current = current_item;
            ImguiNative.igCombo_Str_arr(label, &current, items, items.Length, popup_max_height_in_items);
            current_item = current;
        }

        internal unsafe static void DragFloat(string label, ref float v, float v_speed, float v_min, float v_max)
        {
            float value = v;
            ImguiNative.igDragFloat(label, &value, v_speed, v_min, v_max, null, ImGuiSliderFlags.None);
            v = value;
        }

        internal unsafe static void DragInt(string label, ref int v, float v_speed, int v_min, int v_max)
        {
            int value = v;
            ImguiNative.igDragInt(label, &value, v_speed, v_min, v_max, null, ImGuiSliderFlags.None);
            v = value;
        }

        internal unsafe static Vector2 GetIODisplaySize()
        {
            return ImguiNative.igGetIO_Nil()->DisplaySize;
        }

        internal unsafe static bool GetIOWantCaptureMouse()
        {
            return ImguiNative.igGetIO_Nil()->WantCaptureMouse == 1;
        }

        internal unsafe static void InputInt(string label, ref int v, int step, int step_fast)
        {
            int value = v;
            ImguiNative.igInputInt(label, &value, step, step_fast, ImGuiInputTextFlags.None);
            v = value;
        }

        internal unsafe static void InputText(string label, ref string text, int maxStringLength)
        {
            // At most `maxStringLength - 1` bytes are copied, so the last byte always stays zero
            // as a terminator; for example, with a limit of 8 and 10 source bytes, 7 bytes are
            // kept.
            byte[] buffer = new byte[maxStringLength];
            byte[] source = Encoding.UTF8.GetBytes(text);
            Array.Copy(source, buffer, Math.Min(source.Length, maxStringLength - 1));
            fixed (byte* ptr = buffer)
            {
                ImguiNative.igInputText(label, ptr, (uint)maxStringLength, ImGuiInputTextFlags.None, null, null);
            }
            // The result ends at the first zero byte, or at the end of the buffer if no zero byte
            // is found.
            int length = Array.IndexOf(buffer, (byte)0);
            if (length < 0)
            {
                length = buffer.Length;
            }
            text = Encoding.UTF8.GetString(buffer, 0, length);
        }

        internal static bool IsItemHovered()
        {
            return ImguiNative.igIsItemHovered(ImGuiHoveredFlags.None);
        }

        internal static void OpenPopup(string str_id)
        {
            ImguiNative.igOpenPopup_Str(str_id, ImGuiPopupFlags.None);
        }

        internal static void SameLine()
        {
            ImguiNative.igSameLine(0f, 0f);
        }

        internal unsafe static void SetNextWindowPosCenter()
        {
            // A pivot of (0.5, 0.5) puts the window's middle on the viewport centre, and
            // `Appearing` applies this only when the window first appears, so the user can move it
            // afterwards.
            ImguiNative.igSetNextWindowPos(ImguiNative.igGetMainViewport()->GetCenter(), ImGuiCond.Appearing, Vector2.One * 0.5f);
        }

        internal unsafe static bool SliderFloat(string label, ref float v, float v_min, float v_max)
        {
            float value = v;
            // The native result is returned so callers can react to changes; the edited value is
            // copied back either way.
            bool result = ImguiNative.igSliderFloat(label, &value, v_min, v_max, null, ImGuiSliderFlags.None);
            v = value;
            return result;
        }

        internal unsafe static bool SliderInt(string label, ref int v, int v_min, int v_max)
        {
            int value = v;
            bool result = ImguiNative.igSliderInt(label, &value, v_min, v_max, null, ImGuiSliderFlags.None);
            v = value;
            return result;
        }

        internal unsafe static void Spinner(string text)
        {
            // The elapsed seconds divided by 0.05 give a step count, and `& 3` picks one of the
            // four characters; for example, 1.37 s gives 27.4, which truncates to 27, and 27 & 3 =
            // 3 selects the backslash.
            ImguiNative.igText(string.Format("{0}{1}", text, "|/-\\"[(int)(ImguiNative.igGetTime() / 0.05f) & 3]));
        }
    }
}
