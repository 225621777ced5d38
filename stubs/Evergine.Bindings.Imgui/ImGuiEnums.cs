// Working replacement: the ImGui enums the callers name, with the values of the native cimgui 1.89.1 (docking) that ImGui.NET ships.
namespace Evergine.Bindings.Imgui
{
    public enum ImGuiCol
    {
        Text = 0,
        TextDisabled = 1,
        WindowBg = 2,
        ChildBg = 3,
        PopupBg = 4,
        Border = 5,
        BorderShadow = 6,
        FrameBg = 7,
        FrameBgHovered = 8,
        FrameBgActive = 9,
        TitleBg = 10,
        TitleBgActive = 11,
        TitleBgCollapsed = 12,
        MenuBarBg = 13,
        ScrollbarBg = 14,
        ScrollbarGrab = 15,
        ScrollbarGrabHovered = 16,
        ScrollbarGrabActive = 17,
        CheckMark = 18,
        SliderGrab = 19,
        SliderGrabActive = 20,
        Button = 21,
        ImGuiCol_Button = 21,
        ButtonHovered = 22,
        ButtonActive = 23,
        Header = 24,
        HeaderHovered = 25,
        HeaderActive = 26,
        Separator = 27,
        SeparatorHovered = 28,
        SeparatorActive = 29,
        ResizeGrip = 30,
        ResizeGripHovered = 31,
        ResizeGripActive = 32,
        Tab = 33,
        TabHovered = 34,
        /// <summary>
        /// Slots 35 to 39 and 51 have no member here, so those Colors entries can only be reached
        /// by raw number; the native 1.89.1 docking enum names them.
        /// </summary>
        PlotLines = 40,
        PlotLinesHovered = 41,
        PlotHistogram = 42,
        PlotHistogramHovered = 43,
        TableHeaderBg = 44,
        TableBorderStrong = 45,
        TableBorderLight = 46,
        TableRowBg = 47,
        TableRowBgAlt = 48,
        TextSelectedBg = 49,
        DragDropTarget = 50,
        NavWindowingHighlight = 52,
        NavWindowingDimBg = 53,
        ModalWindowDimBg = 54,
    }

    [Flags]
    public enum ImGuiColorEditFlags
    {
        None = 0,
        NoInputs = 32,
    }

    [Flags]
    public enum ImGuiCond
    {
        None = 0,
        Always = 1,
        FirstUseEver = 4,
        Appearing = 8,
    }

    [Flags]
    public enum ImGuiDragDropFlags
    {
        None = 0,
    }

    [Flags]
    public enum ImGuiHoveredFlags
    {
        None = 0,
        AllowWhenDisabled = 512,
        DelayNormal = 2048,

        /// <summary>
        /// Newer than the native 1.89.1: <see cref="ImguiNative.igIsItemHovered"/> turns it into
        /// that version's short tooltip delay.
        /// </summary>
        ForTooltip = 1 << 20,
    }

    [Flags]
    public enum ImGuiInputTextFlags
    {
        None = 0,
        CharsNoBlank = 8,
        AutoSelectAll = 16,
        EnterReturnsTrue = 32,
    }

    public enum ImGuiKey
    {
        Escape = 526,
    }

    public enum ImGuiMouseButton
    {
        Left = 0,
    }

    [Flags]
    public enum ImGuiPopupFlags
    {
        None = 0,
        AnyPopupId = 128,
    }

    [Flags]
    public enum ImGuiSelectableFlags
    {
        AllowDoubleClick = 4,
    }

    [Flags]
    public enum ImGuiSliderFlags
    {
        None = 0,
        AlwaysClamp = 16,
        ImGuiSliderFlags_AlwaysClamp = 16,
    }

    public enum ImGuiStyleVar
    {
        FramePadding = 11,
        ImGuiStyleVar_FramePadding = 11,
    }

    [Flags]
    public enum ImGuiTableColumnFlags
    {
        None = 0,
    }

    [Flags]
    public enum ImGuiTableFlags
    {
        RowBg = 64,
        BordersInnerV = 512,
        BordersOuter = 1280,
        ScrollY = 33554432,
    }

    [Flags]
    public enum ImGuiTableRowFlags
    {
        None = 0,
    }

    [Flags]
    public enum ImGuiTreeNodeFlags
    {
        /// <summary>
        /// Named AllowItemOverlap in the native 1.89.1.
        /// </summary>
        AllowOverlap = 4,
        DefaultOpen = 32,
    }

    [Flags]
    public enum ImGuiWindowFlags
    {
        None = 0,
        NoTitleBar = 1,
        NoResize = 2,
        NoMove = 4,
        NoScrollbar = 8,
        NoCollapse = 32,
        AlwaysAutoResize = 64,
    }
}
