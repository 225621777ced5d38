/*
 * Runs a small HTTP listener on a loopback port to answer the update check, then drives a
 * TestHost's Help and File menus to check the startup update offer, the up-to-date alert, About's
 * clipboard copy and Exit. The port is chosen once per process, and a module initializer points
 * the program at it before any test runs. Each UpdateServer therefore takes that same port and
 * must be disposed before the next one starts, as the nested using blocks do. Message reads a
 * dialog's private "message" field by reflection, and gives null while the dialog is disabled.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Typhoon.Features.ClipBoard;
using Typhoon.Features.UI;
using Typhoon.Features.Versioning;
using Xunit;

namespace Typhoon.Tests;

/// <summary>
/// The update server stand-in, in this process on a loopback port: it answers latest.txt with the
/// version it is given.
/// </summary>
internal sealed class UpdateServer : IDisposable
{
    /// <summary>
    /// Static, so every UpdateServer in the run binds this one port.
    /// </summary>
    private static readonly int Port = FreePort();
    private readonly HttpListener listener = new();

    public UpdateServer(string latestVersion)
    {
        this.listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        this.listener.Start();
        // A background loop serves one request at a time until Dispose stops the listener.
        _ = Task.Run(async () =>
        {
            while (this.listener.IsListening)
            {
                var context = await this.listener.GetContextAsync();
                // Only this exact path gets 200 and the version followed by CRLF; any other path
                // gets 404 with an empty body.
                bool found = context.Request.Url!.AbsolutePath == "/installers/release/latest.txt";
                context.Response.StatusCode = found ? 200 : 404;
                var body = Encoding.UTF8.GetBytes(found ? latestVersion + "\r\n" : string.Empty);
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
    }

    // The program reads the address once, so every host of this test run asks this port.
    [ModuleInitializer]
    internal static void PointTheProgramHere() => Environment.SetEnvironmentVariable("TYPHOON_UPDATES_URL", $"http://127.0.0.1:{Port}");

    public void Dispose() => this.listener.Stop();

    /// <summary>
    /// Binding port 0 lets the OS pick a free loopback port; the probe is stopped so HttpListener
    /// can bind it, and nothing holds the port in between.
    /// </summary>
    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}

public class HelpJobsTests
{
    /// <summary>
    /// A disabled dialog yields null, so a hidden dialog can be told apart from one showing a
    /// message.
    /// </summary>
    private static string? Message(Evergine.Framework.Component dialog) =>
        dialog.IsEnabled ? (string?)dialog.GetType().GetField("message", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(dialog) : null;

    [Fact]
    public void StartOffersANewerVersionAndHelpMenuSaysWhenUpToDate()
    {
        using (new UpdateServer("99.0.0.0"))
        using (var host = new TestHost())
        {
            var offer = UserInput.Component<AcceptCancelBehavior>(host);
            // Each poll advances one frame, because the check's HTTP reply arrives asynchronously;
            // the wait gives up after 5000 ms.
            Assert.True(SpinWait.SpinUntil(() => { host.Frames(1); return Message(offer)?.StartsWith("New version found: 99.0.0.0.") == true; }, 5000));
        }

        var own = new VersioningService().GetTyphoonVersion().Split('-')[0];
        using (new UpdateServer(own))
        using (var host = new TestHost())
        {
            var alert = UserInput.Component<AlertBehavior>(host);
            // Five frames after startup with an up-to-date version, no alert shows; only the menu
            // check reports it.
            host.Frames(5);
            Assert.Null(Message(alert));

            // Help: Manual, Check for Updates, About.
            UserInput.Menu(host, 4, 1);
            Assert.True(SpinWait.SpinUntil(() => { host.Frames(1); return Message(alert) == "Application is up to date. No new version available"; }, 5000));
        }
    }

    [Fact]
    public void AboutCopiesTheMachineHashToTheClipboard()
    {
        using var host = new TestHost();
        // Menu 4, item 2 is Help > About.
        UserInput.Menu(host, 4, 2);

        // The About window's only button, met going down through its middle.
        UserInput.Click(host, UserInput.Item(host, new Evergine.Mathematics.Vector2(360, 150), new Evergine.Mathematics.Vector2(0, 3), 0));
        // The container resolves the clipboard to the test service, whose Text holds what was
        // copied.
        Assert.Equal(MyApplication.GetMachineHash(), ((TestClipBoardService)host.App.Container.Resolve<IClipBoardService>()).Text);
    }

    [Fact]
    public void FileExitAsksTheHostToClose()
    {
        using var host = new TestHost();

        // File: New, Open..., Open Recent, Open URL..., Save Project, Save Project as..., Export, Exit.
        UserInput.Menu(host, 0, 7);
        // Closed counts requests to close, so exactly one is expected.
        Assert.Equal(1, ((TestCloseApplicationService)host.App.Container.Resolve<ICloseApplicationService>()).Closed);
    }
}
