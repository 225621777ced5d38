/*
 * Simulates user input and runs tests of the view features: the limit box, camera navigation and
 * projection, panning, orthographic zoom, and dragging the gizmo with undo. UserInput calls the
 * non-public handlers of the window's keyboard and mouse dispatchers through reflection, then
 * advances frames so the app reacts before the next call. Item sweeps the pointer along a line and
 * reads the hovered ImGui ID to find widgets without knowing their coordinates, and Menu builds on
 * it. Most tests load a 10-point cloud whose bounds span a 2 x 4 x 6 box.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using Evergine.Common.Input.Keyboard;
using Evergine.Common.Input.Mouse;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Typhoon.Features.Camera3d;
using Typhoon.Features.LimitBox;
using Typhoon.Features.Manipulation;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.UI;
using Typhoon.Features.Undo;
using Typhoon.PlugIns;
using Xunit;
using N = System.Numerics;

namespace Typhoon.Tests;

/// <summary>
/// What a user does with keys and mouse, fed to the stand-in window's dispatchers, and the ImGui
/// items met along a line of the screen (found by hovering them).
/// </summary>
internal static class UserInput
{
    /// <summary>
    /// Native cimgui call that returns the ID of the item ImGui has under the pointer, or 0 when
    /// there is none.
    /// </summary>
    [DllImport("cimgui")]
    private static extern uint igGetHoveredID();

    /// <summary>
    /// Finds the named non-public instance handler on the given type and calls it with one
    /// argument; a wrong name gives a null method and the call throws.
    /// </summary>
    private static void Handle(object dispatcher, Type type, string method, object argument) =>
        type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(dispatcher, [argument]);

    /// <summary>
    /// Each key and button event is followed by two frames; Scroll below runs only one.
    /// </summary>
    public static void KeyDown(TestHost host, Keys key) { Handle(host.Window.KeyboardDispatcher, typeof(KeyboardDispatcher), "HandleKeyDown", key); host.Frames(2); }

    public static void KeyUp(TestHost host, Keys key) { Handle(host.Window.KeyboardDispatcher, typeof(KeyboardDispatcher), "HandleKeyUp", key); host.Frames(2); }

    /// <summary>
    /// A full press and release, so four frames in all.
    /// </summary>
    public static void Key(TestHost host, Keys key) { KeyDown(host, key); KeyUp(host, key); }

    /// <summary>
    /// The coordinates are truncated to whole pixels.
    /// </summary>
    public static void Move(TestHost host, Vector2 at) { Handle(host.Window.MouseDispatcher, typeof(MouseDispatcher), "HandleMouseMove", new Point((int)at.X, (int)at.Y)); host.Frames(2); }

    public static void Down(TestHost host, MouseButtons button) { Handle(host.Window.MouseDispatcher, typeof(MouseDispatcher), "HandleMouseButtonDown", button); host.Frames(2); }

    public static void Up(TestHost host, MouseButtons button) { Handle(host.Window.MouseDispatcher, typeof(MouseDispatcher), "HandleMouseButtonUp", button); host.Frames(2); }

    public static void Scroll(TestHost host, MouseScrollDirections direction) { Handle(host.Window.MouseDispatcher, typeof(MouseDispatcher), "HandleMouseScroll", direction); host.Frames(1); }

    public static void Click(TestHost host, Vector2 at) { Move(host, at); Down(host, MouseButtons.Left); Up(host, MouseButtons.Left); }

    /// <summary>The centre of the index-th ImGui item hovered along the line from start by step (disabled items count too).</summary>
    public static Vector2 Item(TestHost host, Vector2 start, Vector2 step, int index, int maxSteps = 150)
    {
        // Without this entry move, the first sample of the sweep could miss its hover.
        Move(host, start - step); // the first move only enters the window
        uint current = 0;
        // found starts at -1 so that the first item hovered gets index 0; first records the step
        // at which the current item was entered.
        int found = -1, first = 0;
        for (int i = 0; i < maxSteps; i++)
        {
            Move(host, start + step * i);
            uint id = igGetHoveredID();
            // The item is reported once the pointer leaves it, so its whole span on the line is
            // known.
            if (id != current && current != 0 && found == index)
            {
                // Returns the middle of the steps first..i-1; for example, with start (40,100),
                // step (0,4) and an item hovered from step 3 to 7, this gives (40,120).
                return start + step * ((first + i - 1) / 2f);
            }

            // A change straight from one item to another also counts as a new item, and an ID met
            // again after a gap counts again.
            if (id != current && id != 0)
            {
                (found, first) = (found + 1, i);
            }

            current = id;
        }

        // Also thrown when the wanted item is still hovered at the last step, because it was never
        // left.
        throw new InvalidOperationException($"Item {index} not found from {start}");
    }

    /// <summary>Opens the index-th menu of the main menu bar and clicks its index-th enabled item.</summary>
    public static void Menu(TestHost host, int menu, int item)
    {
        // Sweeps the menu bar rightward at y = 10 in 4-pixel steps, then sweeps the opened menu
        // downward from y = 26 in a column 40 pixels right of the header's centre.
        var header = Item(host, new Vector2(2, 10), new Vector2(4, 0), menu);
        Click(host, header);
        Click(host, Item(host, new Vector2(header.X + 40, 26), new Vector2(0, 4), item));
    }

    public static T Component<T>(TestHost host, string? tag = null) where T : Component =>
        StartTests.SceneOf(host.App).Managers.EntityManager.FindFirstComponentOfType<T>(false, tag)!;

    /// <summary>
    /// Waits until a cloud has loaded, runs two frames more, then makes the only loaded item the
    /// selection; Single throws if several items are loaded.
    /// </summary>
    public static Entity LoadedCloud(TestHost host)
    {
        var ioService = host.App.Container.Resolve<IIOService>();
        Assert.True(OpenTests.CloudLoaded(host, c => c.IsPointCloudLoaded));
        host.Frames(2);
        return ioService.Selected = ioService.GetLoadedItems().Single();
    }
}

public class ViewJobsTests
{
    // Ten points along the diagonal of a 2 x 4 x 6 box.
    private static readonly Vector3[] Box = Enumerable.Range(0, 10).Select(i => new Vector3(2, 4, 6) * (i / 9f)).ToArray();

    [Fact]
    public void LimitBoxCyclesWithTheKeyTheToolbarAndTheViewMenuAndClipsToTheSelectedCloud()
    {
        using var host = new TestHost(OpenTests.WritePcd(Box));
        var bounds = UserInput.LoadedCloud(host).FindComponent<PointCloudDrawable>()!.BoundingBox!.Value;
        var limitBox = UserInput.Component<LimitBoxComponent>(host);
        // The limit-box values are read from the draw context of the main camera's progressive
        // render path.
        var context = ((ProgressiveRenderPath)UserInput.Component<Camera3D>(host, "MainCamera").RenderPath).DrawContext;

        // From the asserts, the limit-box cycle runs None, with handlers, without handlers, then
        // back to None, and switching on fits the box to the selected cloud's bounds to within
        // 1e-4.
        UserInput.Key(host, Keys.L);
        Assert.Equal(LimitBoxState.LimitBoxWithHandlers, limitBox.CurrentState);
        Assert.Equal("LIMITBOX_ON", context.LimitBoxActiveDirective);
        Assert.True(Vector3.Distance(bounds.Min, context.MinLimitBox) < 1e-4f);
        Assert.True(Vector3.Distance(bounds.Max, context.MaxLimitBox) < 1e-4f);

        // The toolbox on the left: camera, grid, bounding box, centre, limit box.
        UserInput.Click(host, UserInput.Item(host, new Vector2(40, 100), new Vector2(0, 4), 4));
        Assert.Equal(LimitBoxState.LimitBoxWithoutHandlers, limitBox.CurrentState);

        // View: projection, bounding box, centre, limit box, grid.
        UserInput.Menu(host, 3, 3);
        Assert.Equal(LimitBoxState.None, limitBox.CurrentState);
        Assert.Equal("LIMITBOX_OFF", context.LimitBoxActiveDirective);
        Assert.False(limitBox.Owner.IsEnabled);
    }

    [Fact]
    public void CameraFliesZoomsPansOrbitsCentresAndSwitchesToOrthoWhileGridAndBoxToggle()
    {
        using var host = new TestHost(OpenTests.WritePcd(Box));
        var bounds = UserInput.LoadedCloud(host).FindComponent<PointCloudDrawable>()!.BoundingBox!.Value;
        var camera = UserInput.Component<Camera3D>(host, "MainCamera");
        var ui = UserInput.Component<UILogicUnit>(host);
        var transform = camera.Transform;
        var forward = transform.WorldTransform.Forward;
        // Signed distance the camera has moved from the given point along the given axis.
        float Along(Vector3 from, Vector3 axis) => Vector3.Dot(transform.Position - from, axis);

        // Orbit around the selection keeps the distance to its centre, until O stops it.
        var centre = bounds.Center;
        // With orbit on, 10 frames must move the camera while keeping its distance to the bounds
        // centre the same to three decimals.
        UserInput.Key(host, Keys.O);
        var orbitStart = transform.Position;
        float radius = Vector3.Distance(orbitStart, centre);
        host.Frames(10);
        Assert.NotEqual(orbitStart, transform.Position);
        Assert.Equal(radius, Vector3.Distance(transform.Position, centre), 3);
        UserInput.Key(host, Keys.O);

        // Fly: W with the right button held; zoom: the wheel; pan: a middle-button drag.
        forward = transform.WorldTransform.Forward;
        var start = transform.Position;
        UserInput.Move(host, new Vector2(400, 300));
        UserInput.Down(host, MouseButtons.Right);
        // W is held across the two frames run by KeyDown, while the right button is still down.
        UserInput.KeyDown(host, Keys.W);
        UserInput.KeyUp(host, Keys.W);
        UserInput.Up(host, MouseButtons.Right);
        Assert.True(Along(start, forward) > 0.1f);
        start = transform.Position;
        UserInput.Scroll(host, MouseScrollDirections.Up);
        // One wheel notch moves the camera exactly 1 unit along its view, to three decimals.
        Assert.Equal(1f, Along(start, forward), 3);
        start = transform.Position;
        UserInput.Down(host, MouseButtons.Middle);
        // A 50-pixel drag to the right; only some movement along the camera's right axis is
        // required.
        UserInput.Move(host, new Vector2(450, 300));
        UserInput.Up(host, MouseButtons.Middle);
        Assert.True(Math.Abs(Along(start, transform.WorldTransform.Right)) > 0.01f);

        // Centre: the camera backs off along its view until the selection (6 at its longest) fills it.
        UserInput.Key(host, Keys.C);
        host.Frames(60);
        var toCentre = Vector3.Normalize(centre - transform.Position);
        Assert.True(Vector3.Dot(toCentre, transform.WorldTransform.Forward) > 0.999f);
        // The first term is the distance at which 6 fills the field of view, and 3 is half of 6;
        // with a 90 degree field, tan 45 = 1 gives 3 + 3 = 6, to one decimal.
        Assert.Equal((6 / (2 * MathF.Tan(camera.FieldOfView / 2))) + 3, Vector3.Distance(centre, transform.Position), 1);

        // Only the flip is checked, so the test holds whatever the starting state is.
        bool grid = ui.IsGridEnabled, box = ui.IsBoundingBoxEnabled;
        UserInput.Key(host, Keys.G);
        UserInput.Key(host, Keys.B);
        Assert.NotEqual(grid, ui.IsGridEnabled);
        Assert.NotEqual(box, ui.IsBoundingBoxEnabled);

        // V blends to an orthographic projection (w = 1, Y flipped for the render target) and back.
        UserInput.Key(host, Keys.V);
        host.Frames(30);
        Assert.True(ui.IsOrthogonalCameraEnabled);
        // M44 is 1 for an orthographic projection and 0 for a perspective one; a negative M22
        // means Y is flipped.
        Assert.Equal(1f, camera.Projection.M44, 4);
        Assert.True(camera.Projection.M22 < 0);
        UserInput.Key(host, Keys.V);
        host.Frames(30);
        Assert.Equal(0f, camera.Projection.M44, 4);

        // Near and far planes (the panel's Camera View) still reach the projection afterwards.
        camera.NearPlane = 1;
        camera.FarPlane = 100;
        host.Frames(1);
        // M33 equals far / (near - far), so 100 / (1 - 100) is about -1.0101, showing the new
        // planes are used once perspective is back.
        Assert.Equal(100f / (1 - 100), camera.Projection.M33, 4);
    }

    [Fact]
    public void PanGoesOnWithTheWorldOriginBehindTheCamera()
    {
        using var host = new TestHost();
        var transform = UserInput.Component<Camera3D>(host, "MainCamera").Transform;
        void Pan()
        {
            UserInput.Move(host, new Vector2(400, 300));
            UserInput.Down(host, MouseButtons.Middle);
            UserInput.Move(host, new Vector2(450, 300));
            UserInput.Up(host, MouseButtons.Middle);
        }

        Pan();
        // Past the origin, looking away from it: the drag plane through the origin is behind.
        transform.Position = transform.WorldTransform.Forward * 10;
        var start = transform.Position;
        Pan();
        // The second drag, made with the origin behind the camera, must still move it sideways.
        Assert.True(Math.Abs(Vector3.Dot(transform.Position - start, transform.WorldTransform.Right)) > 0.01f);
    }

    [Fact]
    public void OrthographicZoomInStopsShortOfAnEmptyView()
    {
        using var host = new TestHost();
        var camera = UserInput.Component<Camera3D>(host, "MainCamera");
        UserInput.Key(host, Keys.V);
        host.Frames(30);
        UserInput.Move(host, new Vector2(400, 300));
        // Twelve notches zoom in well past the usual range.
        for (int i = 0; i < 12; i++)
        {
            UserInput.Scroll(host, MouseScrollDirections.Up);
        }

        // M22 must stay finite and strictly negative, which rules out 0, infinity and NaN.
        Assert.InRange(camera.Projection.M22, float.MinValue, -float.Epsilon);
    }

    /// <summary>Also for an item under a moved parent (a plug-in's entity selected through IIOService.Selected).</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void GizmoDragMovesTheSelectedItemAsOneUndoableStep(bool parented)
    {
        using var host = new TestHost(OpenTests.WritePcd(Box));
        var item = UserInput.LoadedCloud(host);
        if (parented)
        {
            // Moving the parent to (1,2,3) makes the selected child's world position differ from
            // its local one.
            var child = new Entity { Tag = "PlugIn" }.AddComponent(new Transform3D());
            item.AddChild(child);
            item.FindComponent<Transform3D>()!.Position = new Vector3(1, 2, 3);
            item = host.App.Container.Resolve<IIOService>().Selected = child;
        }

        var transform = item.FindComponent<Transform3D>()!;
        var undo = host.App.Container.Resolve<UndoService>();
        var camera = UserInput.Component<Camera3D>(host, "MainCamera");
        UserInput.Key(host, Keys.T);

        // Where the gizmo's longest translate handle lies on the 800x600 screen.
        var m = camera.View * camera.Projection;
        // Copies the view-projection element by element into System.Numerics, so Vector4.Transform
        // can project points with the same row-vector order.
        var viewProjection = new N.Matrix4x4(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        N.Vector2 Screen(Vector3 p)
        {
            var clip = N.Vector4.Transform(new N.Vector4(p.X, p.Y, p.Z, 1), viewProjection);
            // Perspective divide, then normalised device coordinates to pixels with Y flipped; NDC
            // (0,0) becomes (400,300).
            return new N.Vector2((clip.X / clip.W * 0.5f) + 0.5f, 0.5f - (clip.Y / clip.W * 0.5f)) * new N.Vector2(800, 600);
        }

        var view = camera.View;
        var origin = transform.Position;
        var o = Screen(origin);
        // Finds how many pixels one world unit along the camera's right axis covers, then picks a
        // length that spans 0.12 x 600 = 72 pixels; if one unit covers 144 pixels, the length is
        // 0.5.
        float length = 0.12f * 600 / N.Vector2.Distance(o, Screen(origin + new Vector3(view.M11, view.M21, view.M31)));
        // The axis whose handle projects longest is the least foreshortened one, so it is the
        // easiest to hit.
        var handle = new[] { Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ }.Select(a => Screen(origin + (a * length))).OrderBy(e => -N.Vector2.Distance(e, o)).First();
        // Grabs the handle 60% of the way out, then drags 60 pixels further along its screen
        // direction.
        var grab = o + ((handle - o) * 0.6f);
        var drop = grab + (N.Vector2.Normalize(handle - o) * 60);

        UserInput.Move(host, new Vector2(1, 1)); // the pointer enters the window
        UserInput.Move(host, new Vector2(grab.X, grab.Y));
        UserInput.Down(host, MouseButtons.Left);
        UserInput.Move(host, new Vector2(drop.X, drop.Y));
        // Extra frames so the drag is applied before the button is released.
        host.Frames(2);
        UserInput.Up(host, MouseButtons.Left);
        var moved = transform.Position;
        Assert.True(Vector3.Distance(origin, moved) > 0.1f);
        // One undo must restore the exact start and one redo the moved position, which shows the
        // whole drag was recorded as a single step.
        Assert.True(undo.CanUndo);

        undo.Undo();
        Assert.Equal(origin, transform.Position);
        undo.Redo();
        Assert.Equal(moved, transform.Position);
    }
}
