// Working replacement: the cimgui calls the callers make, forwarded to the native cimgui 1.89.1 through the served ImGui.NET package.
using Evergine.Mathematics;
using N = ImGuiNET.ImGuiNative;

namespace Evergine.Bindings.Imgui
{
    /// <summary>
    /// The Dear ImGui C API as the callers use it: strings are passed as managed strings (copied to
    /// UTF-8 for the call), flags as bools, vectors as engine vectors. Text parameters that the C
    /// API reads as a printf format (igText, igSetTooltip, igLabelText) are shown verbatim.
    /// </summary>
    public static unsafe class ImguiNative
    {
        public static ImGuiPayload* igAcceptDragDropPayload(string type, ImGuiDragDropFlags flags)
        {
            using var t = new Utf8(type);
            return (ImGuiPayload*)N.igAcceptDragDropPayload(t, (ImGuiNET.ImGuiDragDropFlags)flags);
        }

        public static void igAlignTextToFramePadding() => N.igAlignTextToFramePadding();

        public static bool igBegin(string name, bool* p_open, ImGuiWindowFlags flags)
        {
            using var n = new Utf8(name);
            return N.igBegin(n, (byte*)p_open, (ImGuiNET.ImGuiWindowFlags)flags) != 0;
        }

        public static void igBeginDisabled(bool disabled) => N.igBeginDisabled(disabled ? (byte)1 : (byte)0);

        public static bool igBeginDragDropSource(ImGuiDragDropFlags flags) => N.igBeginDragDropSource((ImGuiNET.ImGuiDragDropFlags)flags) != 0;

        public static bool igBeginDragDropTarget() => N.igBeginDragDropTarget() != 0;

        public static bool igBeginMainMenuBar() => N.igBeginMainMenuBar() != 0;

        public static bool igBeginMenu(string label, bool enabled)
        {
            using var l = new Utf8(label);
            return N.igBeginMenu(l, enabled ? (byte)1 : (byte)0) != 0;
        }

        public static bool igBeginPopupModal(string name, bool* p_open, ImGuiWindowFlags flags)
        {
            using var n = new Utf8(name);
            return N.igBeginPopupModal(n, (byte*)p_open, (ImGuiNET.ImGuiWindowFlags)flags) != 0;
        }

        public static bool igBeginTable(string str_id, int column, ImGuiTableFlags flags, Vector2 outer_size, float inner_width)
        {
            using var s = new Utf8(str_id);
            return N.igBeginTable(s, column, (ImGuiNET.ImGuiTableFlags)flags, Vec.To(outer_size), inner_width) != 0;
        }

        public static bool igButton(string label, Vector2 size)
        {
            using var l = new Utf8(label);
            return N.igButton(l, Vec.To(size)) != 0;
        }

        public static float igCalcItemWidth() => N.igCalcItemWidth();

        public static bool igCheckbox(string label, bool* v)
        {
            using var l = new Utf8(label);
            return N.igCheckbox(l, (byte*)v) != 0;
        }

        public static void igCloseCurrentPopup() => N.igCloseCurrentPopup();

        public static bool igCollapsingHeader_TreeNodeFlags(string label, ImGuiTreeNodeFlags flags)
        {
            using var l = new Utf8(label);
            return N.igCollapsingHeader_TreeNodeFlags(l, (ImGuiNET.ImGuiTreeNodeFlags)flags) != 0;
        }

        public static bool igColorEdit4(string label, Vector4* col, ImGuiColorEditFlags flags)
        {
            using var l = new Utf8(label);
            return N.igColorEdit4(l, (System.Numerics.Vector4*)col, (ImGuiNET.ImGuiColorEditFlags)flags) != 0;
        }

        public static bool igCombo_Str(string label, int* current_item, string items_separated_by_zeros, int popup_max_height_in_items)
        {
            using var l = new Utf8(label);
            using var items = new Utf8(items_separated_by_zeros);
            return N.igCombo_Str(l, current_item, items, popup_max_height_in_items) != 0;
        }

        public static bool igCombo_Str_arr(string label, int* current_item, string[] items, int items_count, int popup_max_height_in_items)
        {
            using var l = new Utf8(label);
            byte** natives = stackalloc byte*[items_count];
            for (int i = 0; i < items_count; i++)
            {
                natives[i] = new Utf8(items[i]).Ptr;
            }

            try
            {
                return N.igCombo_Str_arr(l, current_item, natives, items_count, popup_max_height_in_items) != 0;
            }
            finally
            {
                for (int i = 0; i < items_count; i++)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal((IntPtr)natives[i]);
                }
            }
        }

        public static bool igDragFloat(string label, float* v, float v_speed, float v_min, float v_max, string format, ImGuiSliderFlags flags)
        {
            using var l = new Utf8(label);
            using var f = new Utf8(format);
            return N.igDragFloat(l, v, v_speed, v_min, v_max, f, (ImGuiNET.ImGuiSliderFlags)flags) != 0;
        }

        public static bool igDragInt(string label, int* v, float v_speed, int v_min, int v_max, string format, ImGuiSliderFlags flags)
        {
            using var l = new Utf8(label);
            using var f = new Utf8(format);
            return N.igDragInt(l, v, v_speed, v_min, v_max, f, (ImGuiNET.ImGuiSliderFlags)flags) != 0;
        }

        public static void igEnd() => N.igEnd();

        public static void igEndDisabled() => N.igEndDisabled();

        public static void igEndDragDropSource() => N.igEndDragDropSource();

        public static void igEndDragDropTarget() => N.igEndDragDropTarget();

        public static void igEndMainMenuBar() => N.igEndMainMenuBar();

        public static void igEndMenu() => N.igEndMenu();

        public static void igEndPopup() => N.igEndPopup();

        public static void igEndTable() => N.igEndTable();

        public static Vector2 igGetContentRegionAvail()
        {
            System.Numerics.Vector2 avail;
            N.igGetContentRegionAvail(&avail);
            return Vec.From(avail);
        }

        public static float igGetCursorPosY() => N.igGetCursorPosY();

        public static ImGuiIO* igGetIO_Nil() => (ImGuiIO*)N.igGetIO();

        public static ImGuiViewport* igGetMainViewport() => (ImGuiViewport*)N.igGetMainViewport();

        public static ImGuiStyle* igGetStyle() => (ImGuiStyle*)N.igGetStyle();

        public static double igGetTime() => N.igGetTime();

        public static bool igImageButton(string str_id, ImTextureRef tex_ref, Vector2 image_size, Vector2 uv0, Vector2 uv1, Vector4 bg_col, Vector4 tint_col)
        {
            using var s = new Utf8(str_id);
            return N.igImageButton(s, tex_ref.TexID, Vec.To(image_size), Vec.To(uv0), Vec.To(uv1), Vec.To(bg_col), Vec.To(tint_col)) != 0;
        }

        public static bool igInputInt(string label, int* v, int step, int step_fast, ImGuiInputTextFlags flags)
        {
            using var l = new Utf8(label);
            return N.igInputInt(l, v, step, step_fast, (ImGuiNET.ImGuiInputTextFlags)flags) != 0;
        }

        public static bool igInputText(string label, byte* buf, uint buf_size, ImGuiInputTextFlags flags, ImGuiInputTextCallback callback, void* user_data)
        {
            using var l = new Utf8(label);
            ImGuiNET.ImGuiInputTextCallback native = callback == null ? null : data => callback(data);
            return N.igInputText(l, buf, buf_size, (ImGuiNET.ImGuiInputTextFlags)flags, native, user_data) != 0;
        }

        public static bool igIsItemDeactivatedAfterEdit() => N.igIsItemDeactivatedAfterEdit() != 0;

        public static bool igIsItemHovered(ImGuiHoveredFlags flags)
        {
            // The ForTooltip bit is removed and DelayShort alone is asked of the native call, so
            // this stub waits only for the short hover delay; newer Dear ImGui instead applies the
            // style's own tooltip hover flags for ForTooltip, and those style settings play no
            // part here.
            var native = (ImGuiNET.ImGuiHoveredFlags)(flags & ~ImGuiHoveredFlags.ForTooltip);
            if ((flags & ImGuiHoveredFlags.ForTooltip) != 0)
            {
                native |= ImGuiNET.ImGuiHoveredFlags.DelayShort;
            }

            return N.igIsItemHovered(native) != 0;
        }

        public static bool igIsKeyPressed_Bool(ImGuiKey key, bool repeat) => N.igIsKeyPressed_Bool((ImGuiNET.ImGuiKey)key, repeat ? (byte)1 : (byte)0) != 0;

        public static bool igIsMouseDoubleClicked_Nil(ImGuiMouseButton button) => N.igIsMouseDoubleClicked((ImGuiNET.ImGuiMouseButton)button) != 0;

        public static bool igIsPopupOpen_Str(string str_id, ImGuiPopupFlags flags)
        {
            using var s = new Utf8(str_id);
            return N.igIsPopupOpen_Str(s, (ImGuiNET.ImGuiPopupFlags)flags) != 0;
        }

        public static void igLabelText(string label, string fmt)
        {
            using var l = new Utf8(label);
            using var f = new Utf8(fmt, escapeFormat: true);
            N.igLabelText(l, f);
        }

        public static bool igMenuItem_Bool(string label, string shortcut, bool selected, bool enabled)
        {
            using var l = new Utf8(label);
            using var s = new Utf8(shortcut);
            return N.igMenuItem_Bool(l, s, selected ? (byte)1 : (byte)0, enabled ? (byte)1 : (byte)0) != 0;
        }

        public static void igOpenPopup_Str(string str_id, ImGuiPopupFlags popup_flags)
        {
            using var s = new Utf8(str_id);
            N.igOpenPopup_Str(s, (ImGuiNET.ImGuiPopupFlags)popup_flags);
        }

        public static void igPopID() => N.igPopID();

        public static void igPopStyleColor(int count) => N.igPopStyleColor(count);

        public static void igPopStyleVar(int count) => N.igPopStyleVar(count);

        public static void igPopTextWrapPos() => N.igPopTextWrapPos();

        public static void igProgressBar(float fraction, Vector2 size_arg, string overlay = null)
        {
            using var o = new Utf8(overlay);
            N.igProgressBar(fraction, Vec.To(size_arg), o);
        }

        public static void igPushID_Int(int int_id) => N.igPushID_Int(int_id);

        public static void igPushID_Str(string str_id)
        {
            using var s = new Utf8(str_id);
            N.igPushID_Str(s);
        }

        public static void igPushStyleColor_Vec4(ImGuiCol idx, Vector4 col) => N.igPushStyleColor_Vec4((ImGuiNET.ImGuiCol)idx, Vec.To(col));

        public static void igPushStyleVar_Vec2(ImGuiStyleVar idx, Vector2 val) => N.igPushStyleVar_Vec2((ImGuiNET.ImGuiStyleVar)idx, Vec.To(val));

        public static void igPushTextWrapPos(float wrap_local_pos_x) => N.igPushTextWrapPos(wrap_local_pos_x);

        public static void igSameLine(float offset_from_start_x, float spacing) => N.igSameLine(offset_from_start_x, spacing);

        public static bool igSelectable_Bool(string label, bool selected, ImGuiSelectableFlags flags, Vector2 size)
        {
            using var l = new Utf8(label);
            return N.igSelectable_Bool(l, selected ? (byte)1 : (byte)0, (ImGuiNET.ImGuiSelectableFlags)flags, Vec.To(size)) != 0;
        }

        public static void igSeparator() => N.igSeparator();

        public static void igSetCursorPosY(float local_y) => N.igSetCursorPosY(local_y);

        public static bool igSetDragDropPayload(string type, void* data, uint sz, ImGuiCond cond)
        {
            using var t = new Utf8(type);
            return N.igSetDragDropPayload(t, data, sz, (ImGuiNET.ImGuiCond)cond) != 0;
        }

        /// <summary>
        /// Newer than the native 1.89.1; done as that version would: a tooltip while the last item
        /// is hovered for the tooltip delay.
        /// </summary>
        public static void igSetItemTooltip(string fmt)
        {
            if (igIsItemHovered(ImGuiHoveredFlags.ForTooltip))
            {
                igSetTooltip(fmt);
            }
        }

        public static void igSetNextItemWidth(float item_width) => N.igSetNextItemWidth(item_width);

        public static void igSetNextWindowPos(Vector2 pos, ImGuiCond cond, Vector2 pivot) => N.igSetNextWindowPos(Vec.To(pos), (ImGuiNET.ImGuiCond)cond, Vec.To(pivot));

        public static void igSetNextWindowSize(Vector2 size, ImGuiCond cond) => N.igSetNextWindowSize(Vec.To(size), (ImGuiNET.ImGuiCond)cond);

        public static void igSetScrollHereY(float center_y_ratio) => N.igSetScrollHereY(center_y_ratio);

        public static void igSetTooltip(string fmt)
        {
            using var f = new Utf8(fmt, escapeFormat: true);
            N.igSetTooltip(f);
        }

        public static bool igSliderFloat(string label, float* v, float v_min, float v_max, string format, ImGuiSliderFlags flags)
        {
            using var l = new Utf8(label);
            using var f = new Utf8(format);
            return N.igSliderFloat(l, v, v_min, v_max, f, (ImGuiNET.ImGuiSliderFlags)flags) != 0;
        }

        public static bool igSliderInt(string label, int* v, int v_min, int v_max, string format, ImGuiSliderFlags flags)
        {
            using var l = new Utf8(label);
            using var f = new Utf8(format);
            return N.igSliderInt(l, v, v_min, v_max, f, (ImGuiNET.ImGuiSliderFlags)flags) != 0;
        }

        public static void igSpacing() => N.igSpacing();

        public static void igStyleColorsDark(ImGuiStyle* dst) => N.igStyleColorsDark((ImGuiNET.ImGuiStyle*)dst);

        public static void igTableHeadersRow() => N.igTableHeadersRow();

        public static bool igTableNextColumn() => N.igTableNextColumn() != 0;

        public static void igTableNextRow(ImGuiTableRowFlags row_flags, float min_row_height) => N.igTableNextRow((ImGuiNET.ImGuiTableRowFlags)row_flags, min_row_height);

        public static void igTableSetupColumn(string label, ImGuiTableColumnFlags flags, float init_width_or_weight, uint user_id)
        {
            using var l = new Utf8(label);
            N.igTableSetupColumn(l, (ImGuiNET.ImGuiTableColumnFlags)flags, init_width_or_weight, user_id);
        }

        public static void igText(string fmt)
        {
            // Unlike the C API, where a '%' in fmt starts a printf conversion, the text here is
            // escaped first: "100% done" is sent as "100%% done", which the native side prints as
            // "100% done". The same escaping applies to igSetTooltip, igLabelText's text and
            // igSetItemTooltip.
            using var f = new Utf8(fmt, escapeFormat: true);
            N.igText(f);
        }

        public static bool igTreeNodeEx_Str(string label, ImGuiTreeNodeFlags flags)
        {
            using var l = new Utf8(label);
            return N.igTreeNodeEx_Str(l, (ImGuiNET.ImGuiTreeNodeFlags)flags) != 0;
        }

        public static void igTreePop() => N.igTreePop();
    }
}
