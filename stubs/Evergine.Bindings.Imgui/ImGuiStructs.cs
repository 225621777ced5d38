// Working replacement: the ImGui state structs the callers reach through native pointers, read and written in place in the native cimgui 1.89.1 memory.
using System.Runtime.CompilerServices;
using Evergine.Mathematics;
using NIO = ImGuiNET.ImGuiIO;
using NPayload = ImGuiNET.ImGuiPayload;
using NStyle = ImGuiNET.ImGuiStyle;
using NViewport = ImGuiNET.ImGuiViewport;

namespace Evergine.Bindings.Imgui
{
    /// <summary>
    /// The ImGui IO state. Only ever used through the pointer <see cref="ImguiNative.igGetIO_Nil"/>
    /// returns: each member reads or writes the native field at that address.
    /// </summary>
    public unsafe struct ImGuiIO
    {
        private NIO* Native => (NIO*)Unsafe.AsPointer(ref this);

        public Vector2 DisplaySize => Vec.From(this.Native->DisplaySize);

        public float MouseDoubleClickTime
        {
            get => this.Native->MouseDoubleClickTime;
            set => this.Native->MouseDoubleClickTime = value;
        }

        public byte WantCaptureMouse => this.Native->WantCaptureMouse;

        public byte WantTextInput => this.Native->WantTextInput;
    }

    /// <summary>
    /// The live ImGui style, used through the pointer <see cref="ImguiNative.igGetStyle"/> returns.
    /// </summary>
    public unsafe struct ImGuiStyle
    {
        private NStyle* Native => (NStyle*)Unsafe.AsPointer(ref this);

        public float Alpha { get => this.Native->Alpha; set => this.Native->Alpha = value; }

        public Vector2 WindowPadding { get => Vec.From(this.Native->WindowPadding); set => this.Native->WindowPadding = Vec.To(value); }

        public float WindowRounding { get => this.Native->WindowRounding; set => this.Native->WindowRounding = value; }

        public float WindowBorderSize { get => this.Native->WindowBorderSize; set => this.Native->WindowBorderSize = value; }

        public Vector2 WindowTitleAlign { get => Vec.From(this.Native->WindowTitleAlign); set => this.Native->WindowTitleAlign = Vec.To(value); }

        public float ChildRounding { get => this.Native->ChildRounding; set => this.Native->ChildRounding = value; }

        public float ChildBorderSize { get => this.Native->ChildBorderSize; set => this.Native->ChildBorderSize = value; }

        public float PopupBorderSize { get => this.Native->PopupBorderSize; set => this.Native->PopupBorderSize = value; }

        public Vector2 FramePadding { get => Vec.From(this.Native->FramePadding); set => this.Native->FramePadding = Vec.To(value); }

        public float FrameRounding { get => this.Native->FrameRounding; set => this.Native->FrameRounding = value; }

        public float FrameBorderSize { get => this.Native->FrameBorderSize; set => this.Native->FrameBorderSize = value; }

        public Vector2 ItemSpacing { get => Vec.From(this.Native->ItemSpacing); set => this.Native->ItemSpacing = Vec.To(value); }

        public Vector2 ItemInnerSpacing { get => Vec.From(this.Native->ItemInnerSpacing); set => this.Native->ItemInnerSpacing = Vec.To(value); }

        public Vector2 CellPadding { get => Vec.From(this.Native->CellPadding); set => this.Native->CellPadding = Vec.To(value); }

        public float IndentSpacing { get => this.Native->IndentSpacing; set => this.Native->IndentSpacing = value; }

        public float ScrollbarSize { get => this.Native->ScrollbarSize; set => this.Native->ScrollbarSize = value; }

        public float ScrollbarRounding { get => this.Native->ScrollbarRounding; set => this.Native->ScrollbarRounding = value; }

        public float GrabMinSize { get => this.Native->GrabMinSize; set => this.Native->GrabMinSize = value; }

        public float GrabRounding { get => this.Native->GrabRounding; set => this.Native->GrabRounding = value; }

        public float TabRounding { get => this.Native->TabRounding; set => this.Native->TabRounding = value; }

        public Vector2 SelectableTextAlign { get => Vec.From(this.Native->SelectableTextAlign); set => this.Native->SelectableTextAlign = Vec.To(value); }

        public byte AntiAliasedLines { get => this.Native->AntiAliasedLines; set => this.Native->AntiAliasedLines = value; }

        public byte AntiAliasedLinesUseTex { get => this.Native->AntiAliasedLinesUseTex; set => this.Native->AntiAliasedLinesUseTex = value; }

        public byte AntiAliasedFill { get => this.Native->AntiAliasedFill; set => this.Native->AntiAliasedFill = value; }

        /// <summary>
        /// The colour table, indexed by <see cref="ImGuiCol"/> (or a raw slot number of this build).
        /// </summary>
        public Vector4* Colors => (Vector4*)&this.Native->Colors_0;
    }

    /// <summary>
    /// A platform viewport, used through the pointer <see cref="ImguiNative.igGetMainViewport"/>
    /// returns.
    /// </summary>
    public unsafe struct ImGuiViewport
    {
        private NViewport* Native => (NViewport*)Unsafe.AsPointer(ref this);

        public Vector2 GetCenter()
        {
            NViewport* viewport = this.Native;
            return new Vector2(viewport->Pos.X + (viewport->Size.X * 0.5f), viewport->Pos.Y + (viewport->Size.Y * 0.5f));
        }
    }

    /// <summary>
    /// A drag and drop payload, used through the pointer <see cref="ImguiNative.igAcceptDragDropPayload"/>
    /// returns.
    /// </summary>
    public unsafe struct ImGuiPayload
    {
        private NPayload* Native => (NPayload*)Unsafe.AsPointer(ref this);

        public void* Data => this.Native->Data;
    }

    /// <summary>
    /// A texture as ImGui draw commands carry it: the id the renderer maps back to its texture.
    /// </summary>
    public readonly struct ImTextureRef
    {
        public ImTextureRef(IntPtr textureId)
        {
            this.TexID = textureId;
        }

        public IntPtr TexID { get; }
    }

    /// <summary>
    /// Callback of <see cref="ImguiNative.igInputText"/>; receives the native
    /// ImGuiInputTextCallbackData.
    /// </summary>
    public unsafe delegate int ImGuiInputTextCallback(void* data);

    internal static class Vec
    {
        public static Vector2 From(System.Numerics.Vector2 v) => new Vector2(v.X, v.Y);

        public static System.Numerics.Vector2 To(Vector2 v) => new System.Numerics.Vector2(v.X, v.Y);

        public static System.Numerics.Vector4 To(Vector4 v) => new System.Numerics.Vector4(v.X, v.Y, v.Z, v.W);
    }
}
