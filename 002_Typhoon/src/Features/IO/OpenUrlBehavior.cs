/*
 * Draws an ImGui dialog that downloads a file from a URL and hands the result to the owner's
 * MenuBarBehavior to open. Update draws the dialog each frame while ShowOpenURL is set. The Open
 * button starts OpenRemoteFileAsync with a fresh cancellation token, and a progress callback feeds
 * the progress bar. Closing the window or pressing Cancel cancels that token. The URL text lives
 * in a StringBuilder that InputText copies to and from a native byte buffer on every frame.
 */
using System.Text;

using Evergine.Bindings.Imgui;
using Evergine.Framework;
using Evergine.Mathematics;
using Evergine.UI;

using Microsoft.Extensions.Logging;

using Typhoon.Features.UI;
using Typhoon.PlugIns;

namespace Typhoon.Features.IO;

public class OpenUrlBehavior(IAlertService alertService, ILogger logger, DownloadService downloadService) : Behavior
{
    
    private readonly IAlertService alertService = alertService;
    private readonly ILogger logger = logger;
    private readonly DownloadService downloadService = downloadService;

    private readonly int maxUrlLength = 4096;
    private readonly StringBuilder urlBuilder = new(4096);

    private float downloadProgress = 0;
    private CancellationTokenSource? cancellationTokenSource;

    [BindComponent(source: BindComponentSource.Owner)]
    private MenuBarBehavior? menuBarBehavior;

    public bool ShowOpenURL { get; set; } = false;

    /// <summary>
    /// True only strictly between 0 and 1, so both a fresh dialog and a completed download count as
    /// idle.
    /// </summary>
    public bool IsDownloading => this.downloadProgress > 0 && this.downloadProgress < 1;

    public CancellationToken CreateCancellationToken()
    {
        // Any earlier download is cancelled and its source disposed before a new one starts, so
        // only the latest token is live.
        if (this.cancellationTokenSource != null)
        {
            this.cancellationTokenSource.Cancel();
            this.cancellationTokenSource.Dispose();
        }

        this.cancellationTokenSource = new CancellationTokenSource();
        return this.cancellationTokenSource.Token;
    }

    public void CancelDownload() => this.cancellationTokenSource?.Cancel();

    public async Task<bool> OpenRemoteFileAsync(string url, CancellationToken cancellationToken)
    {
        var canLoad = false;

        var downloadProgress = new Progress<float>(p =>
        {
            // Reports that arrive after cancellation are dropped, so a cancelled download no
            // longer moves the bar.
            if (!cancellationToken.IsCancellationRequested)
            {
                this.downloadProgress = p;
            }
        });

        var result = await this.downloadService.DownloadFileAsync(url, downloadProgress, true, cancellationToken);

        await Task.Delay(100); //workaround to fill progress bar.
        // Runs on every outcome, so the URL box and the bar are reset even when the download fails
        // or is cancelled.
        this.Clear();
        if(result.IsSuccess && !cancellationToken.IsCancellationRequested)
        {
            this.menuBarBehavior?.Open(result.Value);
            canLoad = true;
            this.ShowOpenURL = false;
            this.logger.LogInformation("Downloaded " + url + ".");
        }

        return canLoad;
    }

    protected override void Update(TimeSpan gameTime)
    {
        this.ShowOpenDialog();
    }

    private void Clear()
    {
        this.downloadProgress = 0f;
        urlBuilder.Clear();        
    }

    private unsafe void ShowOpenDialog()
    {
        if (!this.ShowOpenURL)
        {
            return;
        }

        var viewport = ImguiNative.igGetMainViewport();

        ImguiNative.igSetNextWindowPos(viewport->GetCenter(), ImGuiCond.FirstUseEver, Vector2.One * 0.5f);

        bool showDialog = true;
        if (ImguiNative.igBegin("Open URL...", ImGUIHelpers.Pointer(ref showDialog), ImGuiWindowFlags.NoCollapse | ImGuiWindowFlags.NoResize))
        {
            // Two nested disabled scopes: the whole input is greyed out while downloading, and the
            // Open button is also greyed out while the URL is empty. Both scopes are closed by the
            // two igEndDisabled calls.
            ImguiNative.igBeginDisabled(this.IsDownloading);
            this.InputText("URL", this.urlBuilder, this.maxUrlLength);

            ImguiNative.igBeginDisabled(urlBuilder.Length == 0);
            // The width is 180 + 20 + 60 = 260 pixels. The zero height leaves the height to ImGui.
            if (ImguiNative.igButton("Open", Vector2.UnitX * (180f + 20) + Vector2.UnitX * 60))
            {
                var cancellationToken = this.CreateCancellationToken();
                // Started without awaiting, so frames keep drawing during the download.
                var _ = this.OpenRemoteFileAsync(urlBuilder.ToString(), cancellationToken);
            }
            ImguiNative.igEndDisabled();
            ImguiNative.igEndDisabled();

            if (this.IsDownloading)
            {
                ImguiNative.igProgressBar(downloadProgress, new Vector2(-1, 0));
                if (ImguiNative.igButton("Cancel", Vector2.UnitX * 180 + Vector2.UnitX * 60))
                {
                    this.CancelDownload();                    
                }
            }
        }

        // Closing the window with its close button clears showDialog, which cancels any download,
        // resets the fields and hides the dialog.
        if (!showDialog)
        {
            CancelDownload();
            this.Clear();
            this.ShowOpenURL = false;
        }

        // igEnd is called whether or not igBegin returned true, as ImGui expects.
        ImguiNative.igEnd();
    }

    private unsafe void InputText(string label, StringBuilder text, int maxStringLength)
    {
        var textBytes = stackalloc byte[maxStringLength];
        // Each char is narrowed to a byte, and at most maxStringLength - 1 chars are copied, which
        // leaves room for the terminating zero.
        for (var i = 0; i < text.Length && i < maxStringLength - 1; i++)
        {
            textBytes[i] = (byte)text[i];
        }

        textBytes[text.Length] = 0;

        if (ImguiNative.igInputText(label, textBytes, (uint)maxStringLength, 0, null, null))
        {
            text.Clear();
            // igInputText returns true when the text changed. The builder is then rebuilt from the
            // buffer up to its first zero byte.
            for (var i = 0; textBytes[i] != 0; i++)
            {
                text.Append((char)textBytes[i]);
            }
        }
    }
}
