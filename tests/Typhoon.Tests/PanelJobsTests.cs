using Evergine.Common.Input.Keyboard;
using Evergine.DirectX11;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using PointCloud.Data;
using Typhoon.Features.Manipulation;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.UI;
using Typhoon.Features.Undo;
using Typhoon.PlugIns;
using Xunit;

namespace Typhoon.Tests;

public class PanelJobsTests
{
    [Fact]
    public void SceneRowsSelectCentreHideAndDeleteAndRenderSettingsReachTheRenderer()
    {
        using var host = CloudScene.Open(out var first);
        var ioService = host.App.Container.Resolve<IIOService>();
        // File > Open; the open goes on between the program's frames.
        _ = ioService.OpenAsync(OpenTests.WritePcd(Enumerable.Range(0, 5).Select(i => new Vector3(i, 5, 0)).ToArray()));
        var scene = StartTests.SceneOf(host.App);
        var sceneManager = scene.Managers.FindManager<SceneEntitiesManager>();
        var points = scene.Managers.FindManager<PointDataManager>();
        Assert.True(OpenTests.Until(host, () => points.NumPoints == 15));
        var second = ioService.GetLoadedItems()[1].FindComponent<PointCloudDrawable>()!;
        var context = CloudScene.DrawContext(host);
        Assert.Equal(10u, second.BufferOffset);
        // Its box holds its own points only, not the origin they lie away from.
        Assert.Equal(ContainmentType.Disjoint, second.BoundingBox!.Value.Contains(Vector3.Zero));

        // A click selects the row; a double click centres the camera on it.
        sceneManager.SelectedEntity = first.Owner;
        CloudScene.Find<UILogicUnit>(host).CenterOnSelectedEntity();
        host.Frames(120);
        var camera = scene.Managers.EntityManager.FindFirstComponentOfType<Camera3D>(tag: "MainCamera")!;
        var centre = BoundingBox.Transform(first.BoundingBox!.Value, first.Transform.WorldTransform).Center;
        Assert.True(Vector3.Dot(Vector3.Normalize(centre - camera.Transform.Position), camera.Transform.WorldTransform.Forward) > 0.999f);

        // The eye button hides a row; the renderer gets only the other cloud.
        second.Owner.IsEnabled = false;
        host.Frames(1);
        Assert.Equal(first.BufferOffset, context.CloudRenderBatcher.PreviousBatch.Single().StartIndex);

        // The trash button removes the row; the clouds after it move down in the point buffers.
        second.Owner.IsEnabled = true;
        scene.Managers.EntityManager.Remove(first.Owner);
        sceneManager.SelectedEntity = null;
        host.Frames(2);
        Assert.Equal(1u, sceneManager.PointCloudCount);
        Assert.Equal(0u, second.BufferOffset);
        Assert.Equal(5u, points.NumPoints);

        // Pixel expansion and points per frame.
        points.PointSize = 3;
        points.MaxPointsPerFrame = 2_000_000;
        host.Frames(1);
        Assert.Equal(3u, context.PixelSize);
        Assert.Equal(2_000_000u, context.PointsToProjectPerFrame);
    }

    [Fact]
    public unsafe void DeletingACloudWhileTheNextOneStreamsInMovesTheNextOnesWholeRange()
    {
        using var host = CloudScene.Open(out var first);
        var scene = StartTests.SceneOf(host.App);
        var points = scene.Managers.FindManager<PointDataManager>();
        // A second cloud of 4 points, 2 streamed in so far: the indexer spreads them over its range.
        var second = new PointCloudDrawable { PointCloudFileInfo = new PointCloudFileInfo("second.pcd", 0, 4, default, Matrix4x4.Identity, null!) };
        points.AllocateResources(second);
        var chunk = new CloudPoint[2];
        points.AddPoints(ref chunk, second);
        // The renderer stand-in runs no distribute pass: the test marks the second cloud's slots.
        var data = (CloudPoint*)((DX11Buffer)CloudScene.DrawContext(host).PointsBuffers[0]).Data;
        for (uint i = 0; i < 4; i++)
        {
            data[second.BufferOffset + i].Label = 100 + i;
        }

        scene.Managers.EntityManager.Remove(first.Owner);
        host.Frames(2);
        Assert.Equal(new uint[] { 100, 101, 102, 103 }, new[] { data[0].Label, data[1].Label, data[2].Label, data[3].Label });
    }

    [Fact]
    public void CtrlZCtrlYAndTheEditMenuUndoAndRedoMovesAndYAlsoPicksTheScaleTool()
    {
        using var host = CloudScene.Open(out var cloud);
        var undo = host.App.Container.Resolve<UndoService>();
        var transform = cloud.Transform;
        undo.Do(new ManipulationCommand(transform, Vector3.Zero, Quaternion.Identity, Vector3.One, new Vector3(3, 0, 0), Quaternion.Identity, Vector3.One));
        undo.Do(new ManipulationCommand(transform, new Vector3(3, 0, 0), Quaternion.Identity, Vector3.One, new Vector3(3, 4, 0), Quaternion.Identity, Vector3.One));

        CloudScene.Press(host, Keys.LeftControl, Keys.Z);
        Assert.Equal(new Vector3(3, 0, 0), transform.Position);
        UserInput.Menu(host, 1, 1); // Edit > Redo
        Assert.Equal(new Vector3(3, 4, 0), transform.Position);
        UserInput.Menu(host, 1, 0); // Edit > Undo
        Assert.Equal(new Vector3(3, 0, 0), transform.Position);

        StartTests.SceneOf(host.App).Managers.FindManager<SceneEntitiesManager>().SelectedEntity = cloud.Owner;
        CloudScene.Press(host, Keys.LeftControl, Keys.Y);
        Assert.Equal(new Vector3(3, 4, 0), transform.Position);
        Assert.True(CloudScene.Find<GenericManipulator>(host).IsScalingEnabled);
    }
}
