using System.Reflection;
using Evergine.Common.Input.Keyboard;
using Evergine.DirectX11;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using PointCloud.Data;
using Typhoon.Effects.Selection;
using Typhoon.Features.PointSelection;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.UI;
using Typhoon.Features.Undo;
using Typhoon.PlugIns;
using Xunit;

namespace Typhoon.Tests;

/// <summary>
/// What the selection, label, panel and undo jobs share: a small cloud opened from the command
/// line, the scene's parts, key presses on the window and the commands of the latest frame.
/// </summary>
internal static class CloudScene
{
    public static TestHost Open(out PointCloudDrawable cloud, int points = 10, params string[] labels)
    {
        var path = OpenTests.WritePcd(Enumerable.Range(0, points).Select(i => new Vector3(i, 0, 1)).ToArray());
        if (labels.Length > 0)
        {
            PCD.Metadata.WriteLabels(labels, path, Path.GetFileName(path));
        }

        var host = new TestHost(path);
        var ioService = host.App.Container.Resolve<IIOService>();
        // The loader adds the item to the scene before its points, so the scene is read once they are all in.
        var manager = StartTests.SceneOf(host.App).Managers.FindManager<PointDataManager>();
        Assert.True(OpenTests.Until(host, () => manager.NumPoints == points));
        Assert.True(OpenTests.CloudLoaded(host, c => c.Labels.Length == labels.Length));
        cloud = ioService.GetLoadedItems().Single().FindComponent<PointCloudDrawable>()!;
        host.Frames(1);
        return host;
    }

    public static T Find<T>(TestHost host) where T : Component =>
        StartTests.SceneOf(host.App).Managers.EntityManager.FindFirstComponentOfType<T>(false)!;

    public static ProgressiveDrawContext DrawContext(TestHost host) =>
        ((ProgressiveRenderPath)StartTests.SceneOf(host.App).Managers.EntityManager.FindFirstComponentOfType<Camera3D>(tag: "MainCamera")!.RenderPath).DrawContext;

    /// <summary>
    /// Holds the modifier for a frame, presses the key for one frame and releases both; returns
    /// the commands recorded in the frame the key went down.
    /// </summary>
    public static List<string> Press(TestHost host, Keys modifier, Keys key)
    {
        var keyboard = (TestWindow.TestKeyboard)host.Window.KeyboardDispatcher;
        keyboard.Key(modifier, true);
        host.Frames(1);
        keyboard.Key(key, true);
        host.Frames(1);
        var commands = Commands(host);
        keyboard.Key(key, false);
        keyboard.Key(modifier, false);
        host.Frames(1);
        return commands;
    }

    public static List<string> Commands(TestHost host) =>
        ((DX11CommandQueue)host.App.Container.Resolve<GraphicsPresenter>().GraphicsCommandQueue).Submitted
            .SelectMany(b => b.Commands).Select(c => c.ToString()).ToList();
}

public class SelectionJobsTests
{
    [Fact]
    public async Task SelectAllThenDeleteIsSavedIntoTheProjectAgainAndUndoneWithCtrlZ()
    {
        using var host = CloudScene.Open(out var cloud);
        var selection = CloudScene.Find<SelectionSystem>(host);
        var context = CloudScene.DrawContext(host);
        var undo = host.App.Container.Resolve<UndoService>();
        var sceneManager = StartTests.SceneOf(host.App).Managers.FindManager<SceneEntitiesManager>()!;
        sceneManager.CurrentProjectPath = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "typhoon-" + Guid.NewGuid())).FullName, "p.typh");
        void Save()
        {
            using var stream = File.Create(sceneManager.CurrentProjectPath);
            sceneManager.SerializeScene(stream);
        }

        Save();
        selection.IsEnabled = true; // a selection tool button of the bottom bar
        host.Frames(1);
        uint selectionId = context.CurrentSelectionId;
        uint deletionId = context.CurrentDeletionId;

        var commands = CloudScene.Press(host, Keys.LeftControl, Keys.A);
        Assert.True(selection.IsThereAnySelection);
        Assert.Equal(selectionId + 1, context.CurrentSelectionId);
        int marker = commands.IndexOf("BeginDebugMarker(PointSelection)");
        Assert.True(marker >= 0);
        Assert.Equal("Dispatch(1, 1, 1)", commands.Skip(marker).First(c => c.StartsWith("Dispatch")));

        // Select > Delete asks the bottom bar, which deletes on its next frame.
        CloudScene.Find<BottomBarBehaviour>(host).IsDeleteRequested = true;
        host.Frames(1);
        Assert.Contains("BeginDebugMarker(Deleting selected points)", CloudScene.Commands(host));
        Assert.Equal(context.CurrentSelectionId, context.CurrentDeletionId);
        Assert.False(selection.IsThereAnySelection);
        Assert.True(undo.CanUndo);

        // The renderer stand-in runs no compute pass: the test flags one point deleted as the pass
        // would, and saving the project again writes the cloud without it.
        unsafe
        {
            ((CloudPoint*)((DX11Buffer)context.PointsBuffers[0]).Data)[cloud.BufferOffset].RGBLabel |= 0x80000000;
        }

        Save();
        var importer = new PCD.PCDImporter();
        importer.Initialize(Path.Combine(Path.GetDirectoryName(sceneManager.CurrentProjectPath)!, "PointClouds", Path.GetFileNameWithoutExtension(cloud.PointCloudFileInfo.FileName) + ".pcd"));
        Assert.Equal(9, (await importer.ReadInfoAsync()).PointCount);

        commands = CloudScene.Press(host, Keys.LeftControl, Keys.Z);
        Assert.Contains("BeginDebugMarker(Deleting selected points)", commands);
        Assert.Equal(deletionId, context.CurrentDeletionId);
        Assert.Equal(selectionId + 1, context.CurrentSelectionId);
        Assert.True(undo.CanRedo);
    }

    [Fact]
    public void ToolsSendTheirShapeAndModeAndOnlyASelectionCanBeDeleted()
    {
        using var host = CloudScene.Open(out var cloud);
        var selection = CloudScene.Find<SelectionSystem>(host);
        var shader = (SelectPoints)typeof(SelectionSystem).GetField("selectPoints", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(selection)!;
        var undo = host.App.Container.Resolve<UndoService>();
        selection.IsEnabled = true;
        host.Frames(1);

        // The cube's Select button: a box of half side Radius around the raycast point.
        selection.SetCubeMode();
        selection.Radius = 2;
        selection.StartPointSelection();
        selection.SelectPoints();
        host.Frames(1);
        Assert.Equivalent(new[] { "CUBE", "SELECT" }, shader.ActiveDirectivesNames);
        Assert.Equal(shader.ParamsBuffer_MinPoint + new Vector3(4), shader.ParamsBuffer_MaxPoint);
        Assert.Equal(4f, shader.ParamsBuffer_SquaredRadius);

        // A rectangle dragged up and to the left, in unselect mode.
        selection.SetRectangleMode();
        selection.SwitchSelection();
        selection.InitialCursorPixel = new Point(50, 40);
        selection.CurrentCursorPixel = new Point(10, 80);
        selection.StartPointSelection();
        selection.SelectPoints();
        host.Frames(1);
        Assert.Equivalent(new[] { "RECTANGLE", "UNSELECT" }, shader.ActiveDirectivesNames);
        Assert.Equal(new Vector2(10, 40), shader.ParamsBuffer_MinPixel);
        Assert.Equal(new Vector2(50, 80), shader.ParamsBuffer_MaxPixel);

        // Select > None leaves nothing to delete; Select > Invert does.
        var ui = CloudScene.Find<UILogicUnit>(host);
        ui.PerformSelection(Mode.Unselect);
        selection.DeleteSelection();
        Assert.False(undo.CanUndo);
        ui.PerformSelection(Mode.Invert);
        host.Frames(1);
        Assert.Equivalent(new[] { "RANGE", "INVERT" }, shader.ActiveDirectivesNames);
        selection.DeleteSelection();
        Assert.True(undo.CanUndo);

        // A label's button in the legend selects the cloud's points that carry it.
        selection.SelectLabel(new SelectRange { StartIndex = cloud.BufferOffset, EndIndex = cloud.BufferOffset + cloud.NumPoints, LabelId = 2 });
        host.Frames(1);
        Assert.Equivalent(new[] { "LABEL", "SELECT" }, shader.ActiveDirectivesNames);
        Assert.Equal(2u, shader.ParamsBuffer_SelectLabel);
    }
}
