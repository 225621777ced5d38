/*
 * Loads a cloud of ten points along x and drives the distance, area and volume tools. Before each
 * PlacePoint, RaycastSolver's private picked position is set. Results are read from the visible
 * Text3DMesh labels under the "Measures" entity. Labels() runs a frame first and keeps only texts
 * whose entity, parent and grandparent are all enabled. The second test calls
 * MeasureArea.Triangulate and MeasureVolume.GetConvexHull directly, without a host.
 */
using System.Reflection;
using Evergine.Components.Fonts;
using Evergine.Mathematics;
using Typhoon.Features.Measurement;
using Typhoon.Features.PointSelection;
using Typhoon.Features.Undo;
using Xunit;

namespace Typhoon.Tests;

public class MeasureJobsTests
{
    [Fact]
    public void DistanceAreaAndVolumeAreMeasuredInTheChosenUnitUndoneAndReset()
    {
        using var host = new TestHost(OpenTests.WritePcd(Enumerable.Range(0, 10).Select(i => new Vector3(i, 0, 0)).ToArray()));
        UserInput.LoadedCloud(host);
        var undo = host.App.Container.Resolve<UndoService>();
        var measures = StartTests.SceneOf(host.App).Managers.EntityManager.FindAllByTag("Measures").Single();
        // Reflection handle on the private field that PlacePoint reads as the clicked 3D point.
        var pick = typeof(RaycastSolver).GetField("selector3DPosition", BindingFlags.Instance | BindingFlags.NonPublic)!;
        var raycast = UserInput.Component<RaycastSolver>(host);
        string[] Labels()
        {
            host.Frames(1);
            return measures.FindComponentsInChildren<Text3DMesh>(false).Where(t => t.Owner.IsEnabled && t.Owner.Parent.IsEnabled && t.Owner.Parent.Parent.IsEnabled).Select(t => t.Text).ToArray();
        }

        // One click per point, as the toolbar's mouse handling places them; the point the GPU pick
        // would find under the cursor (the renderer is a stand-in) is set first.
        void Place(Action placePoint, params Vector3[] points)
        {
            foreach (var point in points)
            {
                pick.SetValue(raycast, point);
                placePoint();
            }
        }

        var line = UserInput.Component<LinearMeasureDrawable>(host);
        line.IsMeasuringEnabled = true;
        // From (0, 0, 0) to (3, 4, 0) is 5 m.
        Place(line.PlacePoint, new Vector3(0, 0, 0), new Vector3(3, 4, 0));
        Assert.Equal(new[] { "5.00 m" }, Labels());

        // While measuring, the far plane closes in on the loaded content (precision mode).
        var camera = UserInput.Component<Evergine.Framework.Graphics.Camera3D>(host, "MainCamera");
        // It returns to 1000 once every tool is off.
        Assert.True(camera.FarPlane < 100);
        // Units go m, then in, then ft: 5 m is 196.85 in and 16.40 ft.
        line.ChangeUnit();
        Assert.Equal(new[] { "196.85 in" }, Labels());
        line.ChangeUnit();
        Assert.Equal(new[] { "16.40 ft" }, Labels());
        // Undo removes the last point, so the new one measures 1 m from the origin; the next
        // ChangeUnit wraps from ft back to m.
        undo.Undo();
        Place(line.PlacePoint, new Vector3(0, 0, 1));
        line.ChangeUnit();
        Assert.Equal(new[] { "1.00 m" }, Labels());
        line.ResetMeasure();
        Assert.Empty(Labels());

        // The area closes when its first point is clicked again.
        var area = UserInput.Component<AreaMeasurementDrawable>(host);
        // Choosing another tool switches this one off and drops its undo steps.
        line.IsMeasuringEnabled = false;
        area.IsMeasuringEnabled = true;
        Assert.False(undo.CanUndo);
        // A 2 by 3 rectangle, area 6.
        Place(area.PlacePoint, new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 3, 0), new Vector3(0, 3, 0));
        pick.SetValue(raycast, Vector3.Zero);
        // A frame passes with the cursor over the first point before the closing click.
        Labels();
        Place(area.PlacePoint, Vector3.Zero);
        Assert.Equal(new[] { "6.00 m2" }, Labels());
        undo.Undo();
        Assert.Empty(Labels());
        area.IsMeasuringEnabled = false;

        var volume = UserInput.Component<VolumeMeasurementDrawable>(host);
        volume.IsMeasuringEnabled = true;
        // The hull of these five points has a volume of 4 m3; two unit changes reach ft3, 4 ×
        // 35.3147 ≈ 141.26.
        Place(volume.PlacePoint, new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 2, 0), new Vector3(0, 0, 2), new Vector3(2, 2, 2));
        volume.ChangeUnit();
        volume.ChangeUnit();
        Assert.Equal(new[] { "141.26 ft3" }, Labels());
        volume.ResetMeasure();
        Assert.Empty(Labels());
        volume.IsMeasuringEnabled = false;
        host.Frames(1);
        // One frame after the last tool is switched off, the far plane is back at 1000.
        Assert.Equal(1000, camera.FarPlane);
    }

    [Fact]
    public void AreaOfAConcavePolygonAndVolumeNeedFourPointsForAHull()
    {
        List<MeasurePoint> Points(params Vector3[] positions) => positions.Select(p => { var m = new MeasurePoint(); m.Place(p); return m; }).ToList();

        // An L of three unit squares, and an unplaced point that must not count.
        var area = new MeasureArea();
        // Six corners triangulate into 4 triangles, so 12 indices; the unplaced seventh point is
        // ignored.
        var outline = Points(new(0, 0, 0), new(2, 0, 0), new(2, 1, 0), new(1, 1, 0), new(1, 2, 0), new(0, 2, 0));
        outline.Add(new MeasurePoint());
        area.Triangulate(outline, out _, out var indices);
        Assert.Equal(3f, area.TotalArea, 4);
        Assert.Equal(12, indices.Length);

        var volume = new MeasureVolume();
        // Three points span no volume: no vertices, and the volume is 0.
        volume.GetConvexHull(Points(new(0, 0, 0), new(1, 0, 0), new(0, 1, 0)), out var vertices, out _);
        Assert.Empty(vertices);
        Assert.Equal(0f, volume.TotalVolume);
        // (0.1, 0.1, 0.1) lies inside the tetrahedron, so the hull keeps 4 vertices and a volume
        // of 1/6.
        volume.GetConvexHull(Points(new(0, 0, 0), new(1, 0, 0), new(0, 1, 0), new(0, 0, 1), new(0.1f, 0.1f, 0.1f)), out vertices, out _);
        Assert.Equal(4, vertices.Length);
        Assert.Equal(1f / 6, volume.TotalVolume, 4);
    }
}
