using System.Runtime.CompilerServices;
using OperationResult;
using Evergine.Common.Graphics;
using Evergine.Common.Input.Keyboard;
using Evergine.Common.Input.Mouse;
using Evergine.Common.Input.Pointer;
using Evergine.DirectX11;
using Evergine.Framework.Graphics;
using Typhoon.Features.ClipBoard;
using Typhoon.Features.UI;
using Typhoon.PlugIns;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Typhoon.Tests;

/// <summary>
/// Starts the viewer as Main does after the licence check: MyApplication, the host's container
/// registrations, a window (a stand-in surface here), the renderer stand-in, Initialize and
/// NavigateToMainScene.
/// </summary>
internal sealed class TestHost : IDisposable
{
    static TestHost()
    {
        // Finish saves appdata.json in the user's application data folder (XDG_CONFIG_HOME on
        // Linux, APPDATA on Windows): the tests keep theirs in a temp folder.
        var appData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "typhoon-tests-appdata")).FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        Environment.SetEnvironmentVariable("APPDATA", appData);
    }

    public TestHost(params string[] args)
    {
        this.App = new MyApplication();
        this.App.Container.Register(typeof(IFileDialogService), typeof(TestFileDialogService), null, true);
        this.App.Container.Register(typeof(ICloseApplicationService), typeof(TestCloseApplicationService), null, true);
        this.App.Container.Register(typeof(IClipBoardService), typeof(TestClipBoardService), null, true);
        this.App.ProcessCommandLineArguments(args);
        this.AppData = new AppDataService();
        this.App.Container.RegisterInstance(this.AppData);

        this.Window = new TestWindow(800, 600);
        GraphicsContext graphicsContext = new DX11GraphicsContext();
        graphicsContext.CreateDevice();
        var swapChain = graphicsContext.CreateSwapChain(new SwapChainDescription
        {
            SurfaceInfo = this.Window.SurfaceInfo,
            Width = this.Window.Width,
            Height = this.Window.Height,
            ColorTargetFormat = PixelFormat.R8G8B8A8_UNorm,
            ColorTargetFlags = TextureFlags.RenderTarget | TextureFlags.ShaderResource,
            DepthStencilTargetFormat = PixelFormat.D24_UNorm_S8_UInt,
            DepthStencilTargetFlags = TextureFlags.DepthStencil,
            SampleCount = TextureSampleCount.None,
            IsWindowed = true,
            RefreshRate = 60,
        });
        this.App.Container.Resolve<GraphicsPresenter>().AddDisplay("DefaultDisplay", new Display(this.Window, swapChain));
        this.App.Container.RegisterInstance(graphicsContext);

        this.App.Initialize();
        this.App.NavigateToMainScene();
    }

    public MyApplication App { get; }

    public AppDataService AppData { get; }

    public TestWindow Window { get; }

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            var time = TimeSpan.FromMilliseconds(16);
            this.App.UpdateFrame(time);
            this.App.DrawFrame(time);
        }
    }

    public void Dispose() => this.App.Finish();
}

internal sealed class TestWindow : Window
{
    private readonly uint width;
    private readonly uint height;

    public TestWindow(uint width, uint height)
    {
        this.width = width;
        this.height = height;
    }

    public override uint Width => this.width;

    public override uint Height => this.height;

    public override SurfaceInfo SurfaceInfo => default;

    public override KeyboardDispatcher KeyboardDispatcher { get; } = new TestKeyboard();

    public override MouseDispatcher MouseDispatcher { get; } = new TestMouse();

    public override PointerDispatcher TouchDispatcher { get; } = new TestPointer();

    public override void Dispose()
    {
    }

    internal sealed class TestKeyboard : KeyboardDispatcher
    {
        public void Key(Keys key, bool down)
        {
            if (down) this.HandleKeyDown(key); else this.HandleKeyUp(key);
        }
    }

    private sealed class TestPointer : PointerDispatcher
    {
    }

    private sealed class TestMouse : MouseDispatcher
    {
        public override CursorTypes CursorType => CursorTypes.Arrow;

        public override bool TrySetCursorType(CursorTypes cursorType) => false;

        protected override bool NativeSetCursorPosition(Evergine.Mathematics.Point position) => false;
    }
}

internal sealed class TestFileDialogService : IFileDialogService
{
    public Result<string> Open(string filter) => OperationResult.Helpers.Error();

    public Result<string> Save(string fileNameExtensionWithoutDot) => OperationResult.Helpers.Error();

    public Result<string> SaveWith(string filter) => OperationResult.Helpers.Error();
}

internal sealed class TestCloseApplicationService : ICloseApplicationService
{
    public int Closed { get; private set; }

    public void Close() => this.Closed++;
}

internal sealed class TestClipBoardService : IClipBoardService
{
    public string Text { get; private set; } = string.Empty;

    public void CopyTextToClipBoard(string text) => this.Text = text;
}

#if NETFRAMEWORK
/// <summary>The one-argument Stream.WriteAsync the tests' local servers call, missing on net48 (the Mono run).</summary>
internal static class Net48StreamExtensions
{
    public static Task WriteAsync(this Stream stream, byte[] buffer) => stream.WriteAsync(buffer, 0, buffer.Length);
}
#endif
