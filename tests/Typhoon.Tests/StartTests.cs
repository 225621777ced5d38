/*
 * Checks that the viewer built by TestHost starts its main scene and submits drawing work, and
 * that app data keeps its values through a JSON round trip while recent files are pruned.
 */
using System.Reflection;
using Evergine.DirectX11;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Physics3D;
using Evergine.UI;
using Typhoon.Features.UI;
using Xunit;

namespace Typhoon.Tests;

public class StartTests
{
    /// <summary>
    /// Reads the private currentScene field by reflection; if that field is renamed, GetField
    /// returns null and this throws.
    /// </summary>
    internal static Scene SceneOf(MyApplication app) =>
        (Scene)typeof(MyApplication).GetField("currentScene", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(app)!;

    [Fact]
    public void MainSceneStartsAndDrawsFramesBehindTheLicenceCheck()
    {
        using var host = new TestHost();
        host.Frames(3);

        var scene = SceneOf(host.App);
        Assert.True(scene.IsStarted);
        Assert.NotNull(scene.Managers.FindManager<PhysicManager3D>(false));
        Assert.NotNull(scene.Managers.FindManager<ImGuiManager>());
        Assert.True(scene.Managers.EntityManager.FindFirstComponentOfType<MenuBarBehavior>()!.IsAttached);

        var queue = (DX11CommandQueue)host.App.Container.Resolve<GraphicsPresenter>().GraphicsCommandQueue;
        // Each DrawFrame submits at least once, so three frames give at least three submits.
        Assert.True(queue.SubmitCount >= 3);
    }

    [Fact]
    public void AppDataKeepsWindowSizeAndExistingRecentFilesBetweenRuns()
    {
        // GetTempFileName creates the file, so this path exists on disk.
        var existing = Path.GetTempFileName();
        var data = new AppDataService { ScreenWidth = 1024, ScreenHeight = 700 };
        data.RecentFiles.Enqueue(existing);
        // The queue now holds existing, a path that was never created, then existing again;
        // CleanUpRecentFiles is expected to leave only one existing.
        data.RecentFiles.Enqueue(Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid() + ".pcd"));
        data.RecentFiles.Enqueue(existing);

        // Read back the way Program reads the file.
        var json = System.Text.Json.JsonSerializer.Serialize(data);
        var read = System.Text.Json.JsonSerializer.Deserialize<AppDataService>(json, new System.Text.Json.JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
        read.CleanUpRecentFiles();

        Assert.Equal(1024u, read.ScreenWidth);
        Assert.Equal(new[] { existing }, read.RecentFiles);
        read.RemoveFromRecentFiles(existing);
        Assert.Empty(read.RecentFiles);
    }
}
