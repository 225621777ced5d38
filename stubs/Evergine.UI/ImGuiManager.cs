// Working replacement: the scene manager that runs Dear ImGui (native cimgui through ImGui.NET) on the engine: context, input from the display's dispatchers, font atlas texture, and drawing of the draw lists through the abstract graphics API.
using System.Collections.Generic;
using System.Diagnostics;
using Evergine.Bindings.Imgui;
using Evergine.Common.Graphics;
using Evergine.Common.Input.Keyboard;
using Evergine.Common.Input.Mouse;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using ImGuiNET;
using Buffer = Evergine.Common.Graphics.Buffer;
using ImGuiKey = ImGuiNET.ImGuiKey;

namespace Evergine.UI
{
    /// <summary>
    /// Runs Dear ImGui for a scene. The context exists from construction, so behaviors can style it
    /// while they attach. A frame is always open between two renders: the first one opens when the
    /// manager attaches, and each one is drawn over the scene after the render manager has
    /// rendered, right before the next opens. So behaviors and drawables may call ImGui in their
    /// Update or Draw whatever their order relative to this manager. Input comes from the mouse and
    /// keyboard dispatchers of the active camera's display.
    /// </summary>
    public class ImGuiManager : UpdatableSceneManager
    {
        private const string ShaderSource = @"
cbuffer ProjectionBuffer : register(b0)
{
    float4x4 ProjectionMatrix;
};

Texture2D Texture0 : register(t0);
SamplerState Sampler0 : register(s0);

struct VS_INPUT
{
    float2 pos : POSITION;
    float2 uv : TEXCOORD0;
    float4 col : COLOR0;
};

struct PS_INPUT
{
    float4 pos : SV_POSITION;
    float4 col : COLOR0;
    float2 uv : TEXCOORD0;
};

PS_INPUT VS(VS_INPUT input)
{
    PS_INPUT output;
    output.pos = mul(ProjectionMatrix, float4(input.pos.xy, 0.0, 1.0));
    output.col = input.col;
    output.uv = input.uv;
    return output;
}

float4 PS(PS_INPUT input) : SV_Target
{
    return input.col * Texture0.Sample(Sampler0, input.uv);
}";

        private const int VertexSize = 20;

        [BindService]
        private GraphicsContext graphicsContext = null;

        [BindService]
        private GraphicsPresenter graphicsPresenter = null;

        private readonly IntPtr context;
        private readonly Dictionary<IntPtr, Texture> textures = new Dictionary<IntPtr, Texture>();
        private readonly Dictionary<IntPtr, ResourceSet> resourceSets = new Dictionary<IntPtr, ResourceSet>();
        private readonly Stopwatch frameTimer = new Stopwatch();
        private int lastTextureId;

        private Texture fontTexture;
        private Shader vertexShader;
        private Shader pixelShader;
        private SamplerState sampler;
        private ResourceLayout resourceLayout;
        private GraphicsPipelineState pipelineState;
        private OutputDescription pipelineOutput;
        private Buffer constantBuffer;
        private Buffer vertexBuffer;
        private Buffer indexBuffer;
        private byte[] vertexData = Array.Empty<byte>();
        private byte[] indexData = Array.Empty<byte>();

        private BaseRenderManager renderManager;
        private Display display;
        private bool frameOpen;
        private bool frameUpdated;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImGuiManager"/> class, with its own ImGui
        /// context made current.
        /// </summary>
        public unsafe ImGuiManager()
        {
            this.context = ImGui.CreateContext();
            ImGui.SetCurrentContext(this.context);
            ImGuiIOPtr io = ImGui.GetIO();
            io.BackendFlags |= ImGuiBackendFlags.RendererHasVtxOffset;

            // No imgui.ini: window placement is set by the code each run.
            io.NativePtr->IniFilename = null;
            io.Fonts.AddFontDefault();
        }

        /// <summary>
        /// Registers a texture for ImGui image widgets.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <returns>The reference the widgets take; its id is what the draw commands carry.</returns>
        public ImTextureRef CreateImGuiBinding(Texture texture)
        {
            foreach (var pair in this.textures)
            {
                if (pair.Value == texture)
                {
                    return new ImTextureRef(pair.Key);
                }
            }

            var id = new IntPtr(++this.lastTextureId);
            this.textures.Add(id, texture);
            return new ImTextureRef(id);
        }

        /// <inheritdoc/>
        public override void Update(TimeSpan gameTime)
        {
            ImGui.SetCurrentContext(this.context);

            // Two updates with no render between them: the frame of the first is dropped so the
            // windows of the second don't pile onto it.
            if (this.frameOpen && this.frameUpdated)
            {
                ImGui.EndFrame();
                this.frameOpen = false;
            }

            if (!this.frameOpen)
            {
                this.BeginFrame();
            }

            this.frameUpdated = true;
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            ImGui.SetCurrentContext(this.context);
            this.CreateDeviceObjects();
            this.BeginFrame();
            return base.OnAttached();
        }

        /// <inheritdoc/>
        protected override void OnActivated()
        {
            base.OnActivated();
            this.renderManager = this.Managers.FindManager<BaseRenderManager>(false);
            if (this.renderManager != null)
            {
                this.renderManager.OnPostRender += this.RenderManager_OnPostRender;
            }
        }

        /// <inheritdoc/>
        protected override void OnDeactivated()
        {
            if (this.renderManager != null)
            {
                this.renderManager.OnPostRender -= this.RenderManager_OnPostRender;
                this.renderManager = null;
            }

            base.OnDeactivated();
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            this.SetDisplay(null);
            foreach (var set in this.resourceSets.Values)
            {
                set.Dispose();
            }

            this.resourceSets.Clear();
            this.pipelineState?.Dispose();
            this.resourceLayout?.Dispose();
            this.vertexShader?.Dispose();
            this.pixelShader?.Dispose();
            this.sampler?.Dispose();
            this.constantBuffer?.Dispose();
            this.vertexBuffer?.Dispose();
            this.indexBuffer?.Dispose();
            this.fontTexture?.Dispose();
            ImGui.DestroyContext(this.context);
            base.OnDestroy();
        }

        private void RenderManager_OnPostRender(object sender, EventArgs e)
        {
            ImGui.SetCurrentContext(this.context);
            if (this.frameOpen)
            {
                ImGui.Render();
                this.frameOpen = false;
                if (this.display?.FrameBuffer != null)
                {
                    this.RenderDrawData(ImGui.GetDrawData(), this.display.FrameBuffer);
                }
            }

            this.BeginFrame();
        }

        private void BeginFrame()
        {
            this.SetDisplay(this.renderManager?.ActiveCamera3D?.Display);

            ImGuiIOPtr io = ImGui.GetIO();
            if (this.display != null)
            {
                io.DisplaySize = new System.Numerics.Vector2(this.display.Width, this.display.Height);
            }

            // ImGui wants a positive step; the first frame gets a nominal 60 Hz one.
            float elapsed = this.frameTimer.IsRunning ? (float)this.frameTimer.Elapsed.TotalSeconds : 1f / 60f;
            io.DeltaTime = Math.Max(elapsed, 1e-5f);
            this.frameTimer.Restart();

            ImGui.NewFrame();
            this.frameOpen = true;
            this.frameUpdated = false;
        }

        private unsafe void CreateDeviceObjects()
        {
            if (this.fontTexture != null)
            {
                return;
            }

            var factory = this.graphicsContext.Factory;

            ImFontAtlasPtr fonts = ImGui.GetIO().Fonts;
            fonts.GetTexDataAsRGBA32(out IntPtr pixels, out int width, out int height, out int bytesPerPixel);
            var textureDescription = new TextureDescription
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.R8G8B8A8_UNorm,
                Width = (uint)width,
                Height = (uint)height,
                Depth = 1,
                ArraySize = 1,
                MipLevels = 1,
                Flags = TextureFlags.ShaderResource,
                Usage = ResourceUsage.Default,
                CpuAccess = ResourceCpuAccess.None,
                SampleCount = TextureSampleCount.None,
            };
            var data = new[] { new DataBox(pixels, (uint)(width * bytesPerPixel), (uint)(width * height * bytesPerPixel)) };
            this.fontTexture = factory.CreateTexture(data, ref textureDescription, "ImGui font atlas");
            fonts.SetTexID(this.CreateImGuiBinding(this.fontTexture).TexID);
            fonts.ClearTexData();

            var vertexCode = this.graphicsContext.ShaderCompile(ShaderSource, "VS", ShaderStages.Vertex);
            var vertexDescription = new ShaderDescription(ShaderStages.Vertex, "VS", vertexCode.ByteCode);
            this.vertexShader = factory.CreateShader(ref vertexDescription);
            var pixelCode = this.graphicsContext.ShaderCompile(ShaderSource, "PS", ShaderStages.Pixel);
            var pixelDescription = new ShaderDescription(ShaderStages.Pixel, "PS", pixelCode.ByteCode);
            this.pixelShader = factory.CreateShader(ref pixelDescription);

            var samplerDescription = SamplerStateDescription.Default;
            this.sampler = factory.CreateSamplerState(ref samplerDescription);

            var layoutDescription = new ResourceLayoutDescription(
                new LayoutElementDescription(0, ResourceType.ConstantBuffer, ShaderStages.Vertex),
                new LayoutElementDescription(0, ResourceType.Texture, ShaderStages.Pixel),
                new LayoutElementDescription(0, ResourceType.Sampler, ShaderStages.Pixel));
            this.resourceLayout = factory.CreateResourceLayout(ref layoutDescription);

            var constantDescription = new BufferDescription((uint)sizeof(Matrix4x4), BufferFlags.ConstantBuffer, ResourceUsage.Default);
            this.constantBuffer = factory.CreateBuffer(ref constantDescription, "ImGui projection");
        }

        private unsafe void RenderDrawData(ImDrawDataPtr drawData, FrameBuffer frameBuffer)
        {
            if (drawData.CmdListsCount == 0 || drawData.TotalVtxCount == 0)
            {
                return;
            }

            this.EnsurePipeline(frameBuffer);
            this.EnsureGeometryBuffers(drawData.TotalVtxCount, drawData.TotalIdxCount);

            // Every list goes into one vertex and one index block; commands then address them with
            // the list's start added to their own offsets.
            int vertexBytes = 0;
            int indexBytes = 0;
            for (int n = 0; n < drawData.CmdListsCount; n++)
            {
                ImDrawListPtr list = drawData.CmdListsRange[n];
                int listVertexBytes = list.VtxBuffer.Size * VertexSize;
                int listIndexBytes = list.IdxBuffer.Size * sizeof(ushort);
                fixed (byte* vertices = this.vertexData)
                fixed (byte* indices = this.indexData)
                {
                    System.Buffer.MemoryCopy((void*)list.VtxBuffer.Data, vertices + vertexBytes, this.vertexData.Length - vertexBytes, listVertexBytes);
                    System.Buffer.MemoryCopy((void*)list.IdxBuffer.Data, indices + indexBytes, this.indexData.Length - indexBytes, listIndexBytes);
                }

                vertexBytes += listVertexBytes;
                indexBytes += listIndexBytes;
            }

            // Orthographic projection of ImGui's pixel space (origin top left) to clip space.
            float left = drawData.DisplayPos.X;
            float right = drawData.DisplayPos.X + drawData.DisplaySize.X;
            float top = drawData.DisplayPos.Y;
            float bottom = drawData.DisplayPos.Y + drawData.DisplaySize.Y;
            var projection = new Matrix4x4(
                2f / (right - left), 0, 0, 0,
                0, 2f / (top - bottom), 0, 0,
                0, 0, 0.5f, 0,
                (right + left) / (left - right), (top + bottom) / (bottom - top), 0.5f, 1f);

            var commandBuffer = this.graphicsPresenter.GraphicsCommandQueue.CommandBuffer();
            commandBuffer.Begin();
            commandBuffer.UpdateBufferData(this.constantBuffer, ref projection);
            fixed (byte* vertices = this.vertexData)
            fixed (byte* indices = this.indexData)
            {
                commandBuffer.UpdateBufferData(this.vertexBuffer, (IntPtr)vertices, (uint)vertexBytes);
                commandBuffer.UpdateBufferData(this.indexBuffer, (IntPtr)indices, (uint)indexBytes);
            }

            var renderPass = new RenderPassDescription(frameBuffer, ClearValue.None);
            commandBuffer.BeginRenderPass(ref renderPass);
            commandBuffer.SetViewports(new[] { new Viewport(0, 0, frameBuffer.Width, frameBuffer.Height) });
            commandBuffer.SetGraphicsPipelineState(this.pipelineState);
            commandBuffer.SetVertexBuffers(new[] { this.vertexBuffer });
            commandBuffer.SetIndexBuffer(this.indexBuffer, IndexFormat.UInt16);

            var scissor = new Rectangle[1];
            uint listVertexStart = 0;
            uint listIndexStart = 0;
            for (int n = 0; n < drawData.CmdListsCount; n++)
            {
                ImDrawListPtr list = drawData.CmdListsRange[n];
                for (int i = 0; i < list.CmdBuffer.Size; i++)
                {
                    ImDrawCmdPtr command = list.CmdBuffer[i];
                    if (command.UserCallback != IntPtr.Zero || command.ElemCount == 0)
                    {
                        continue;
                    }

                    System.Numerics.Vector4 clip = command.ClipRect;
                    int x = (int)(clip.X - left);
                    int y = (int)(clip.Y - top);
                    int width = (int)(clip.Z - left) - x;
                    int height = (int)(clip.W - top) - y;
                    if (width <= 0 || height <= 0 || !this.TryGetResourceSet(command.TextureId, out ResourceSet resourceSet))
                    {
                        continue;
                    }

                    scissor[0] = new Rectangle(x, y, width, height);
                    commandBuffer.SetScissorRectangles(scissor);
                    commandBuffer.SetResourceSet(resourceSet);
                    commandBuffer.DrawIndexed(command.ElemCount, listIndexStart + command.IdxOffset, listVertexStart + command.VtxOffset);
                }

                listVertexStart += (uint)list.VtxBuffer.Size;
                listIndexStart += (uint)list.IdxBuffer.Size;
            }

            commandBuffer.EndRenderPass();
            commandBuffer.End();
            commandBuffer.Commit();
        }

        private void EnsurePipeline(FrameBuffer frameBuffer)
        {
            OutputDescription output = frameBuffer.OutputDescription;
            if (this.pipelineState != null && this.pipelineOutput.Equals(output))
            {
                return;
            }

            this.pipelineState?.Dispose();
            var rasterizer = RasterizerStates.None;
            rasterizer.ScissorEnable = true;
            var layout = new LayoutDescription()
                .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.Position))
                .Add(new ElementDescription(ElementFormat.Float2, ElementSemanticType.TexCoord))
                .Add(new ElementDescription(ElementFormat.UByte4Normalized, ElementSemanticType.Color));
            var description = new GraphicsPipelineDescription
            {
                PrimitiveTopology = PrimitiveTopology.TriangleList,
                InputLayouts = new InputLayouts().Add(layout),
                Shaders = new GraphicsShaderStateDescription
                {
                    VertexShader = this.vertexShader,
                    PixelShader = this.pixelShader,
                },
                ResourceLayouts = new[] { this.resourceLayout },
                RenderStates = new RenderStateDescription
                {
                    RasterizerState = rasterizer,
                    BlendState = BlendStates.NonPremultiplied,
                    DepthStencilState = DepthStencilStates.None,
                },
                Outputs = output,
            };
            this.pipelineState = this.graphicsContext.Factory.CreateGraphicsPipeline(ref description);
            this.pipelineOutput = output;
        }

        private void EnsureGeometryBuffers(int vertexCount, int indexCount)
        {
            var factory = this.graphicsContext.Factory;
            int vertexBytes = vertexCount * VertexSize;
            if (this.vertexBuffer == null || this.vertexData.Length < vertexBytes)
            {
                // Grown with headroom so a slowly growing UI does not reallocate every frame.
                int capacity = vertexBytes + (5000 * VertexSize);
                this.vertexBuffer?.Dispose();
                var description = new BufferDescription((uint)capacity, BufferFlags.VertexBuffer, ResourceUsage.Dynamic, ResourceCpuAccess.Write);
                this.vertexBuffer = factory.CreateBuffer(ref description, "ImGui vertices");
                this.vertexData = new byte[capacity];
            }

            int indexBytes = indexCount * sizeof(ushort);
            if (this.indexBuffer == null || this.indexData.Length < indexBytes)
            {
                int capacity = indexBytes + (10000 * sizeof(ushort));
                this.indexBuffer?.Dispose();
                var description = new BufferDescription((uint)capacity, BufferFlags.IndexBuffer, ResourceUsage.Dynamic, ResourceCpuAccess.Write);
                this.indexBuffer = factory.CreateBuffer(ref description, "ImGui indices");
                this.indexData = new byte[capacity];
            }
        }

        private bool TryGetResourceSet(IntPtr textureId, out ResourceSet resourceSet)
        {
            if (this.resourceSets.TryGetValue(textureId, out resourceSet))
            {
                return true;
            }

            if (!this.textures.TryGetValue(textureId, out Texture texture) || texture == null)
            {
                return false;
            }

            var description = new ResourceSetDescription(this.resourceLayout, this.constantBuffer, texture, this.sampler);
            resourceSet = this.graphicsContext.Factory.CreateResourceSet(ref description);
            this.resourceSets.Add(textureId, resourceSet);
            return true;
        }

        private void SetDisplay(Display newDisplay)
        {
            if (newDisplay == this.display)
            {
                return;
            }

            if (this.display != null)
            {
                this.Subscribe(this.display, false);
            }

            this.display = newDisplay;
            if (this.display != null)
            {
                this.Subscribe(this.display, true);
            }
        }

        private void Subscribe(Display target, bool subscribe)
        {
            MouseDispatcher mouse = target.MouseDispatcher;
            KeyboardDispatcher keyboard = target.KeyboardDispatcher;
            if (mouse != null)
            {
                if (subscribe)
                {
                    mouse.MouseMove += this.Mouse_MouseMove;
                    mouse.MouseButtonDown += this.Mouse_MouseButton;
                    mouse.MouseButtonUp += this.Mouse_MouseButton;
                    mouse.MouseScroll += this.Mouse_MouseScroll;
                    mouse.MouseLeave += this.Mouse_MouseLeave;
                }
                else
                {
                    mouse.MouseMove -= this.Mouse_MouseMove;
                    mouse.MouseButtonDown -= this.Mouse_MouseButton;
                    mouse.MouseButtonUp -= this.Mouse_MouseButton;
                    mouse.MouseScroll -= this.Mouse_MouseScroll;
                    mouse.MouseLeave -= this.Mouse_MouseLeave;
                }
            }

            if (keyboard != null)
            {
                if (subscribe)
                {
                    keyboard.KeyDown += this.Keyboard_KeyDown;
                    keyboard.KeyUp += this.Keyboard_KeyUp;
                    keyboard.KeyChar += this.Keyboard_KeyChar;
                }
                else
                {
                    keyboard.KeyDown -= this.Keyboard_KeyDown;
                    keyboard.KeyUp -= this.Keyboard_KeyUp;
                    keyboard.KeyChar -= this.Keyboard_KeyChar;
                }
            }
        }

        // The handlers queue input events; ImGui applies them when the next frame opens.
        private ImGuiIOPtr IO
        {
            get
            {
                ImGui.SetCurrentContext(this.context);
                return ImGui.GetIO();
            }
        }

        private void Mouse_MouseMove(object sender, MouseEventArgs e)
        {
            this.IO.AddMousePosEvent(e.Position.X, e.Position.Y);
        }

        private void Mouse_MouseLeave(object sender, MouseEventArgs e)
        {
            this.IO.AddMousePosEvent(-float.MaxValue, -float.MaxValue);
        }

        private void Mouse_MouseButton(object sender, MouseButtonEventArgs e)
        {
            int button;
            switch (e.Button)
            {
                case MouseButtons.Left:
                    button = 0;
                    break;
                case MouseButtons.Right:
                    button = 1;
                    break;
                case MouseButtons.Middle:
                    button = 2;
                    break;
                case MouseButtons.XButton1:
                    button = 3;
                    break;
                case MouseButtons.XButton2:
                    button = 4;
                    break;
                default:
                    return;
            }

            ImGuiIOPtr io = this.IO;
            io.AddMousePosEvent(e.Position.X, e.Position.Y);
            io.AddMouseButtonEvent(button, e.IsPressed);
        }

        private void Mouse_MouseScroll(object sender, MouseScrollEventArgs e)
        {
            this.IO.AddMouseWheelEvent(e.Delta.X, e.Delta.Y);
        }

        private void Keyboard_KeyDown(object sender, KeyEventArgs e)
        {
            this.AddKey(e.Key, true);
        }

        private void Keyboard_KeyUp(object sender, KeyEventArgs e)
        {
            this.AddKey(e.Key, false);
        }

        private void Keyboard_KeyChar(object sender, KeyCharEventArgs e)
        {
            if (e.Character >= ' ')
            {
                this.IO.AddInputCharacterUTF16(e.Character);
            }
        }

        private void AddKey(Keys key, bool down)
        {
            ImGuiIOPtr io = this.IO;
            switch (key)
            {
                case Keys.LeftControl:
                case Keys.RightControl:
                    io.AddKeyEvent(ImGuiKey.ImGuiMod_Ctrl, down);
                    break;
                case Keys.LeftShift:
                case Keys.RightShift:
                    io.AddKeyEvent(ImGuiKey.ImGuiMod_Shift, down);
                    break;
                case Keys.LeftAlt:
                case Keys.RightAlt:
                    io.AddKeyEvent(ImGuiKey.ImGuiMod_Alt, down);
                    break;
            }

            ImGuiKey imGuiKey = ToImGuiKey(key);
            if (imGuiKey != ImGuiKey.None)
            {
                io.AddKeyEvent(imGuiKey, down);
            }
        }

        private static ImGuiKey ToImGuiKey(Keys key)
        {
            if (key >= Keys.A && key <= Keys.Z)
            {
                return ImGuiKey.A + (key - Keys.A);
            }

            if (key >= Keys.D0 && key <= Keys.D9)
            {
                return ImGuiKey._0 + (key - Keys.D0);
            }

            if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
            {
                return ImGuiKey.Keypad0 + (key - Keys.NumPad0);
            }

            if (key >= Keys.F1 && key <= Keys.F12)
            {
                return ImGuiKey.F1 + (key - Keys.F1);
            }

            switch (key)
            {
                case Keys.Tab: return ImGuiKey.Tab;
                case Keys.Left: return ImGuiKey.LeftArrow;
                case Keys.Right: return ImGuiKey.RightArrow;
                case Keys.Up: return ImGuiKey.UpArrow;
                case Keys.Down: return ImGuiKey.DownArrow;
                case Keys.PageUp: return ImGuiKey.PageUp;
                case Keys.PageDown: return ImGuiKey.PageDown;
                case Keys.Home: return ImGuiKey.Home;
                case Keys.End: return ImGuiKey.End;
                case Keys.Insert: return ImGuiKey.Insert;
                case Keys.Delete: return ImGuiKey.Delete;
                case Keys.Back: return ImGuiKey.Backspace;
                case Keys.Space: return ImGuiKey.Space;
                case Keys.Enter: return ImGuiKey.Enter;
                case Keys.Escape: return ImGuiKey.Escape;
                case Keys.LeftControl: return ImGuiKey.LeftCtrl;
                case Keys.RightControl: return ImGuiKey.RightCtrl;
                case Keys.LeftShift: return ImGuiKey.LeftShift;
                case Keys.RightShift: return ImGuiKey.RightShift;
                case Keys.LeftAlt: return ImGuiKey.LeftAlt;
                case Keys.RightAlt: return ImGuiKey.RightAlt;
                case Keys.Decimal: return ImGuiKey.KeypadDecimal;
                case Keys.Add: return ImGuiKey.KeypadAdd;
                case Keys.Subtract: return ImGuiKey.KeypadSubtract;
                case Keys.Multiply: return ImGuiKey.KeypadMultiply;
                case Keys.Divide: return ImGuiKey.KeypadDivide;
                default: return ImGuiKey.None;
            }
        }
    }
}
