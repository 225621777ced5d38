/*
 * Sets up the application's Dear ImGui look, along with the shared sizes and accent colour that
 * other UI code reads. Apply fetches the live global style and resets its colours to the built-in
 * dark preset. It then overrides border sizes, roundings, alignments, paddings, scrollbar and grab
 * sizes, anti-aliasing flags and most colour slots. Because it writes through a native pointer, it
 * needs an existing ImGui context, and it affects every window drawn after the call.
 */
using Evergine.Bindings.Imgui;
using Evergine.Mathematics;

namespace Typhoon.Features.UI
{
    internal static partial class Style
    {
        /// <summary>
        /// With FramePadding pushed to this value, a 24-unit image plus 8 on each side spans 8 + 24
        /// + 8 = 40, the same as ImageButtonSide.
        /// </summary>
        public static readonly Vector2 ImageButtonPadding = new Vector2(8);
        public static readonly Vector2 ImageButtonSize = new Vector2(24);
        /// <summary>
        /// Integer forms of the image-button outer size and padding, matching the vector fields
        /// above.
        /// </summary>
        public const int ImageButtonSide = 40;
        public const int ImageButtonPaddingSide = 8;
        /// <summary>
        /// Fully opaque blue used for check marks and slider grabs, and in the toolbox for buttons
        /// whose feature is on.
        /// </summary>
        public static readonly Vector4 AccentColor = new Vector4(0.0f, 0.4f, 0.7f, 1);

        public static unsafe void Apply()
        {
            // Pointer to ImGui's current style; every assignment below edits that style in place.
            ImGuiStyle *style = ImguiNative.igGetStyle();

            // Resetting to the dark preset first means any colour slot not set below keeps its
            // dark default.
            ImguiNative.igStyleColorsDark(style);

            // Zero frame and window border sizes hide those outlines, while child windows and
            // popups keep a 1-unit border.
            style->Alpha = 1.0f;
            style->ChildBorderSize = 1.0f;
            style->FrameBorderSize = 0.0f;
            style->PopupBorderSize = 1.0f;
            style->WindowBorderSize = 0.0f;
            style->WindowRounding = 8.0f;
            style->FrameRounding = 4.0f;
            style->ScrollbarRounding = 6.0f;
            style->GrabRounding = 4.0f;
            style->ChildRounding = 4.0f;
            style->TabRounding = 4.0f;

            // Selectable text sits at the left and is vertically centred; window titles are
            // centred both ways.
            style->SelectableTextAlign = new Vector2(0f, 0.5f);
            style->WindowTitleAlign = new Vector2(0.5f, 0.5f);

            style->WindowPadding = new Vector2(10, 10);
            style->FramePadding = new Vector2(6, 4);
            style->ItemSpacing = new Vector2(8, 8);
            style->ItemInnerSpacing = new Vector2(8, 6);
            style->IndentSpacing = 22.0f;
            style->CellPadding = new Vector2(4.0f, 2.0f);

            // Scrollbar thickness, and the minimum length of slider and scrollbar grabs.
            style->ScrollbarSize = 16;
            style->GrabMinSize = 10;

            // These native fields are byte flags, so 1 turns each anti-aliasing option on.
            style->AntiAliasedLines = 1;
            style->AntiAliasedFill = 1;
            style->AntiAliasedLinesUseTex = 1;

            // FONT COLORS
            Set(style, ImGuiCol.Text, new Vector4(1.00f, 1.00f, 1.00f, 1.00f));
            Set(style, ImGuiCol.TextDisabled, new Vector4(0.27f, 0.32f, 0.45f, 1.00f));

            // BACKGROUND COLOR
            Set(style, ImGuiCol.WindowBg, new Vector4(0.08f, 0.09f, 0.10f, 1.00f));
            Set(style, ImGuiCol.ChildBg, new Vector4(0.09f, 0.10f, 0.12f, 1.00f));
            Set(style, ImGuiCol.PopupBg, new Vector4(0.08f, 0.09f, 0.10f, 1.00f));

            // BORDER COLOR
            Set(style, ImGuiCol.Border, new Vector4(0.16f, 0.17f, 0.19f, 1.00f));
            Set(style, ImGuiCol.BorderShadow, new Vector4(0.08f, 0.09f, 0.10f, 1.00f));

            // FRAME BG COLOR
            Set(style, ImGuiCol.FrameBg, new Vector4(0.11f, 0.13f, 0.15f, 1.00f));
            Set(style, ImGuiCol.FrameBgHovered, new Vector4(0.16f, 0.17f, 0.19f, 1.00f));
            Set(style, ImGuiCol.FrameBgActive, new Vector4(0.16f, 0.17f, 0.19f, 1.00f));

            // TITLE COLOR
            Set(style, ImGuiCol.TitleBg, new Vector4(0.05f, 0.05f, 0.07f, 1.00f));
            Set(style, ImGuiCol.TitleBgActive, new Vector4(0.05f, 0.05f, 0.07f, 1.00f));
            Set(style, ImGuiCol.TitleBgCollapsed, new Vector4(0.08f, 0.09f, 0.10f, 1.00f));

            // MENU COLOR
            Set(style, ImGuiCol.MenuBarBg, new Vector4(0.10f, 0.11f, 0.12f, 1.00f));

            // SCROLLBAR COLOR
            Set(style, ImGuiCol.ScrollbarBg, new Vector4(0.05f, 0.05f, 0.07f, 1.00f));
            Set(style, ImGuiCol.ScrollbarGrab, new Vector4(0.12f, 0.13f, 0.15f, 1.00f));
            Set(style, ImGuiCol.ScrollbarGrabHovered, new Vector4(0.16f, 0.17f, 0.19f, 1.00f));
            Set(style, ImGuiCol.ScrollbarGrabActive, new Vector4(0.12f, 0.13f, 0.15f, 1.00f));

            // CHECK MARK COLOR
            Set(style, ImGuiCol.CheckMark, AccentColor);

            // SLIDER COLOR
            Set(style, ImGuiCol.SliderGrab, AccentColor);
            // The active slider grab uses a lighter blue than AccentColor, which the idle grab
            // uses.
            Set(style, ImGuiCol.SliderGrabActive, new Vector4(0.29f, 0.58f, 0.81f, 1.00f));

            // BUTTON COLOR
            Set(style, ImGuiCol.Button, new Vector4(0.12f, 0.13f, 0.15f, 1.00f));
            Set(style, ImGuiCol.ButtonHovered, new Vector4(0.18f, 0.19f, 0.20f, 1.00f));
            Set(style, ImGuiCol.ButtonActive, new Vector4(0.15f, 0.15f, 0.15f, 1.00f));

            // HEADER COLOR
            Set(style, ImGuiCol.Header, new Vector4(0.14f, 0.16f, 0.21f, 1.00f));
            Set(style, ImGuiCol.HeaderHovered, new Vector4(0.11f, 0.11f, 0.11f, 1.00f));
            Set(style, ImGuiCol.HeaderActive, new Vector4(0.08f, 0.09f, 0.10f, 1.00f));

            // SEPARATOR COLOR
            Set(style, ImGuiCol.Separator, new Vector4(0.13f, 0.15f, 0.19f, 1.00f));
            Set(style, ImGuiCol.SeparatorHovered, new Vector4(0.16f, 0.18f, 0.25f, 1.00f));
            Set(style, ImGuiCol.SeparatorActive, new Vector4(0.16f, 0.18f, 0.25f, 1.00f));

            // RESIZE GRIP
            Set(style, ImGuiCol.ResizeGrip, new Vector4(0.15f, 0.15f, 0.15f, 1.00f));
            Set(style, ImGuiCol.ResizeGripHovered, new Vector4(0.97f, 1.00f, 0.50f, 1.00f));
            Set(style, ImGuiCol.ResizeGripActive, new Vector4(1.00f, 1.00f, 1.00f, 1.00f));

            // TAB COLOR
            Set(style, ImGuiCol.Tab, new Vector4(0.08f, 0.09f, 0.10f, 1.00f));
            Set(style, ImGuiCol.TabHovered, new Vector4(0.12f, 0.13f, 0.15f, 1.00f));
            // These three calls go through SetRaw with integer slots instead of named ImGuiCol
            // members.
            SetRaw(style, 35, new Vector4(0.12f, 0.13f, 0.15f, 1.00f));
            SetRaw(style, 36, new Vector4(0.08f, 0.09f, 0.10f, 1.00f));
            SetRaw(style, 37, new Vector4(0.13f, 0.27f, 0.57f, 1.00f));

            // PLOT
            Set(style, ImGuiCol.PlotLines, new Vector4(0.52f, 0.60f, 0.70f, 1.00f));
            Set(style, ImGuiCol.PlotLinesHovered, new Vector4(0.00f, 0.56f, 1.00f, 1.00f));
            Set(style, ImGuiCol.PlotHistogram, new Vector4(0.00f, 0.39f, 0.69f, 1.00f));
            Set(style, ImGuiCol.PlotHistogramHovered, new Vector4(0.00f, 0.56f, 1.00f, 1.00f));

            // TABLES
            Set(style, ImGuiCol.TableHeaderBg, new Vector4(0.05f, 0.05f, 0.07f, 1.00f));
            Set(style, ImGuiCol.TableBorderStrong, new Vector4(0.05f, 0.05f, 0.07f, 1.00f));
            Set(style, ImGuiCol.TableBorderLight, new Vector4(0.00f, 0.00f, 0.00f, 1.00f));
            Set(style, ImGuiCol.TableRowBg, new Vector4(0.12f, 0.13f, 0.15f, 1.00f));
            Set(style, ImGuiCol.TableRowBgAlt, new Vector4(0.10f, 0.11f, 0.12f, 1.00f));

            Set(style, ImGuiCol.TextSelectedBg, new Vector4(0.54f, 0.54f, 0.54f, 1.00f));
            // Another slot set by integer through SetRaw, placed between the text-selection and
            // drag-drop target colours.
            SetRaw(style, 51, new Vector4(0.27f, 0.29f, 1.00f, 1.00f));
            Set(style, ImGuiCol.DragDropTarget, new Vector4(0.50f, 0.51f, 1.00f, 1.00f));
            Set(style, ImGuiCol.NavWindowingHighlight, new Vector4(0.50f, 0.51f, 1.00f, 1.00f));
            // The last two colours use alpha 0.5, so the dim layers behind window switching and
            // modal windows stay half transparent.
            Set(style, ImGuiCol.NavWindowingDimBg, new Vector4(0.20f, 0.18f, 0.55f, 0.50f));
            Set(style, ImGuiCol.ModalWindowDimBg, new Vector4(0.22f, 0.22f, 0.25f, 0.50f));
        }

    }
}
