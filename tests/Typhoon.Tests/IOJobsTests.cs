/*
 * Tests the program's file input and output: downloading a file over HTTP and opening it,
 * importing IFC slabs written in millimetres or metres and ray casting against their colliders,
 * opening and exporting Gaussian splats as .splat and PLY, and saving, clearing and reopening
 * projects. Helpers write fixture files into fresh temporary folders, and Serve answers HTTP
 * requests on a free loopback port. Each test builds its own TestHost, resolves IIOService from
 * its container, opens files through it, and then checks the loaded items, their components and
 * the files left on disk.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging.Abstractions;
using Evergine.Components.Graphics3D;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Physics3D;
using Evergine.GaussianSplatting;
using Evergine.GaussianSplatting.GSplat.Formats.Splat;
using Evergine.Mathematics;
using Evergine.Common.Serialization;
using Typhoon.Features.IO;
using Typhoon.Features.Serialization;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.PlugIns;
using Xunit;

namespace Typhoon.Tests;

/// <summary>
/// Open from URL, IFC import, Gaussian splats, projects.
/// </summary>
public class IOJobsTests
{
    /// <summary>
    /// A string.Format template: {0} is the length unit prefix, {1} the slab's elevation, and {2}
    /// and {3} the low and high corner coordinates of the square. The two triangles (1,2,3) and
    /// (1,3,4) cover the square, and no other braces appear, so none need escaping.
    /// </summary>
    private const string Ifc = @"ISO-10303-21;
HEADER;
FILE_DESCRIPTION(('ViewDefinition [ReferenceView]'),'2;1');
FILE_NAME('slab.ifc','2024-01-01T00:00:00',(''),(''),'','','');
FILE_SCHEMA(('IFC4'));
ENDSEC;
DATA;
#1=IFCSIUNIT(*,.LENGTHUNIT.,{0},.METRE.);
#2=IFCUNITASSIGNMENT((#1));
#10=IFCCARTESIANPOINT((0.,0.,{1}));
#12=IFCAXIS2PLACEMENT3D(#10,$,$);
#13=IFCLOCALPLACEMENT($,#12);
#20=IFCCARTESIANPOINTLIST3D((({2},{2},0.),({3},{2},0.),({3},{3},0.),({2},{3},0.)));
#21=IFCTRIANGULATEDFACESET(#20,$,.F.,((1,2,3),(1,3,4)),$);
#22=IFCSHAPEREPRESENTATION($,'Body','Tessellation',(#21));
#23=IFCPRODUCTDEFINITIONSHAPE($,$,(#22));
#24=IFCSLAB('2O2Fr$t4X7Zf8NOew3FLOH',$,'Slab',$,$,#13,#23,$,.FLOOR.);
ENDSEC;
END-ISO-10303-21;
";

    private static Scene SceneOf(TestHost host) => StartTests.SceneOf(host.App);

    /// <summary>
    /// Each call returns a new, empty folder under the system temp path. The "N" Guid format gives
    /// 32 hex digits without hyphens, so folder names do not collide between tests.
    /// </summary>
    private static string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "typhoon-io-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>A square slab 2 m up, 1 m wide, written in millimetres or metres.</summary>
    private static string WriteIfc(string dir, string name, bool millimetres)
    {
        // In millimetres the unit gets the .MILLI. prefix, the elevation is 2000 and the corners
        // are ±500, which give the same 2 m height and 1 m width as the metre variant's 2 and ±0.5
        // once scaled. In the metre variant $ leaves the prefix unset.
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, millimetres
            ? string.Format(Ifc, ".MILLI.", "2000.", "-500.", "500.")
            : string.Format(Ifc, "$", "2.", "-0.5", "0.5"));
        return path;
    }

    /// <summary>
    /// Builds three splats for i = 0..2: positions (0,1,0), (1,1,-1) and (2,1,-2), uniform scales
    /// 0.1, 0.2 and 0.3, and red channels 0, 40 and 80. All three share the same rotation bytes.
    /// </summary>
    private static Splat[] Splats() => Enumerable.Range(0, 3).Select(i => new Splat
    {
        Position = new Vector3(i, 1, -i),
        Scale = new Vector3(0.1f * (i + 1)),
        PackedColor = new Evergine.Common.Graphics.Color(40 * i, 100, 200, 255),
        PackedRotation = new Byte4 { X = 255, Y = 128, Z = 128, W = 128 },
    }).ToArray();

    private static string WriteSplat(string dir)
    {
        var path = Path.Combine(dir, "scan.splat");
        // MemoryMarshal.AsBytes reinterprets the Splat array as raw bytes, so the file is exactly
        // three Splat records in their in-memory layout. The export test later compares its .splat
        // output against these bytes.
        File.WriteAllBytes(path, MemoryMarshal.AsBytes(Splats().AsSpan()).ToArray());
        return path;
    }

    /// <summary>The splats as a binary PLY of the usual Gaussian-splat properties.</summary>
    private static string WritePly(string dir)
    {
        // The order of these names sets the order of the 14 floats in each binary vertex record
        // written below.
        string[] properties = ["x", "y", "z", "f_dc_0", "f_dc_1", "f_dc_2", "opacity", "scale_0", "scale_1", "scale_2", "rot_0", "rot_1", "rot_2", "rot_3"];
        var path = Path.Combine(dir, "room.ply");
        using var writer = new BinaryWriter(File.Create(path));
        // The ASCII header ends with "end_header\n", and the little-endian vertex records follow
        // it directly with no padding.
        writer.Write(System.Text.Encoding.ASCII.GetBytes($"ply\nformat binary_little_endian 1.0\nelement vertex 3\n{string.Concat(properties.Select(p => $"property float {p}\n"))}end_header\n"));
        foreach (var splat in Splats())
        {
            // Scales are stored as natural logarithms, so scale 0.2 is written as about -1.609.
            // The colour, opacity and rotation values are the same constants for every splat.
            float[] values = [splat.Position.X, splat.Position.Y, splat.Position.Z, 0.5f, 0, -0.5f, 2, MathF.Log(splat.Scale.X), MathF.Log(splat.Scale.Y), MathF.Log(splat.Scale.Z), 1, 0, 0, 0];
            // The method group binds to BinaryWriter.Write(float), which writes 4 bytes per value,
            // or 56 bytes per vertex.
            Array.ForEach(values, writer.Write);
        }

        return path;
    }

    private static HttpListener Serve(string name, byte[] body, HttpStatusCode status = HttpStatusCode.OK)
    {
        // Binding to port 0 lets the operating system choose a free port. The probe is then
        // stopped so HttpListener can take that port number.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        var listener = new HttpListener();
        // HttpListener prefixes must end with a slash, and the request path is matched against "/"
        // + name below.
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Runs in the background and serves requests until the listener stops; the caller does not
        // await it.
        _ = Task.Run(async () =>
        {
            try
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // Every request gets the configured status. Only an OK request for exactly "/"
                    // + name receives the body; any other path gets an OK status with an empty
                    // body.
                    context.Response.StatusCode = (int)status;
                    if (status == HttpStatusCode.OK && context.Request.Url!.AbsolutePath == "/" + name)
                    {
                        context.Response.ContentLength64 = body.Length;
                        await context.Response.OutputStream.WriteAsync(body);
                    }

                    // Closing the response completes it, so the client's request finishes even
                    // when no body was written.
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        });
        // The caller owns the listener. Disposing it ends the loop, because GetContextAsync then
        // throws into the catch above.
        return listener;
    }

    [Fact]
    public async Task OpenUrlDownloadsTheFileAndOpensItAsAnItem()
    {
        // A unique name keeps the downloaded copy, which lands in the temp folder under the same
        // name, apart from other runs.
        var name = $"url-{Guid.NewGuid():N}.pcd";
        var source = OpenTests.WritePcd(Enumerable.Range(0, 10).Select(i => new Vector3(i, 2 * i, -i)).ToArray());
        using var server = Serve(name, File.ReadAllBytes(source));
        using var host = new TestHost();
        var openUrl = SceneOf(host).Managers.EntityManager.FindFirstComponentOfType<OpenUrlBehavior>()!;
        // Opened beforehand so the final assertion can show that a successful open closes the URL
        // dialog.
        openUrl.ShowOpenURL = true;

        var url = $"{server.Prefixes.Single()}{name}";
        Assert.True(await openUrl.OpenRemoteFileAsync(url, openUrl.CreateCancellationToken()));

        var downloaded = Path.Combine(Path.GetTempPath(), name);
        var ioService = host.App.Container.Resolve<IIOService>();
        // Waits until the streamed cloud reports it is loaded, before its point count is read.
        Assert.True(OpenTests.CloudLoaded(host, c => c.IsPointCloudLoaded));
        Assert.Equal(10u, ioService.GetLoadedItems().Single().FindComponent<PointCloudDrawable>()!.LoadedPoints);
        Assert.Equal(downloaded, ioService.GetLoadedItems().Single().FindComponent<SceneItemFileInfo>()!.FilePath);
        Assert.Contains(downloaded, host.AppData.RecentFiles);
        Assert.False(openUrl.ShowOpenURL);
    }

    [Fact]
    public async Task DownloadOfAnUnsupportedTypeOrAFailedRequestLeavesNoFileAndAlerts()
    {
        // Records alert texts so each failure's message can be checked.
        var alerts = new RecordingAlertService();
        var downloadService = new DownloadService(alerts, NullLogger.Instance);
        var progress = new Progress<float>();

        var textName = $"notes-{Guid.NewGuid():N}.txt";
        using (var server = Serve(textName, new byte[] { 1, 2, 3 }))
        {
            // The server does return bytes for the .txt file, but the download is rejected by its
            // extension: it fails, writes no file and alerts with the upper-case extension.
            var result = await downloadService.DownloadFileAsync(server.Prefixes.Single() + textName, progress, true, CancellationToken.None);
            Assert.False(result.IsSuccess);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), textName)));
            Assert.Equal("Remote file: TXT not supported.", alerts.Messages.Last());
        }

        var missingName = $"missing-{Guid.NewGuid():N}.pcd";
        // A 404 with an empty body. The failure's alert starts with "Error: " and no temp file
        // remains.
        using (var server = Serve(missingName, Array.Empty<byte>(), HttpStatusCode.NotFound))
        {
            var result = await downloadService.DownloadFileAsync(server.Prefixes.Single() + missingName, progress, true, CancellationToken.None);
            Assert.False(result.IsSuccess);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), missingName)));
            Assert.StartsWith("Error: ", alerts.Messages.Last());
        }
    }

    [Fact]
    public async Task IfcInMillimetresIsImportedInAContainerWithStaticCollidersRaysHit()
    {
        // The extra dot in "site.v2" shows how the item name is formed: the file stem "site.v2"
        // becomes "site_v2".
        var path = WriteIfc(TempDir(), "site.v2.ifc", millimetres: true);
        using var host = new TestHost();
        var ioService = host.App.Container.Resolve<IIOService>();

        await ioService.OpenAsync(path);
        // Advances the host two frames before the physics queries below.
        host.Frames(2);

        // A scaled model is wrapped in a container named after the file, which is the item.
        var item = ioService.GetLoadedItems().Single();
        Assert.Equal("site_v2", item.Name);
        Assert.Equal(FileType.IFCModel.ToString(), item.Tag);
        Assert.Equal(path, item.FindComponent<SceneItemFileInfo>()!.FilePath);
        // The hierarchy is item, then one container child, then one node that holds the physics
        // body.
        var node = Assert.Single(Assert.Single(item.ChildEntities).ChildEntities);
        Assert.NotNull(node.FindComponent<StaticBody3D>());
        // The mesh collider is not convex, so rays hit the slab's actual triangles rather than a
        // hull.
        Assert.False(node.FindComponent<MeshCollider3D>()!.IsConvex);

        var physics = SceneOf(host).Managers.PhysicManager3D;
        // A ray cast down from y = 10 at the origin hits the slab at y = 2, which is 2000 mm
        // converted to metres; the check allows 3 decimal places.
        var down = new Ray(new Vector3(0, 10, 0), -Vector3.UnitY);
        var hit = physics.RayCast(ref down, 100);
        Assert.True(hit.Succeeded);
        Assert.Equal(2, hit.Point.Y, 3);
        // At x = 3 the ray misses, because the square spans ±0.5 m. Unscaled coordinates of ±500
        // would have been hit here, so this checks that the horizontal extent was scaled too.
        var beside = new Ray(new Vector3(3, 10, 0), -Vector3.UnitY);
        Assert.False(physics.RayCast(ref beside, 100).Succeeded);
    }

    [Fact]
    public async Task IfcInMetresIsTheItemItself()
    {
        var path = WriteIfc(TempDir(), "slab.ifc", millimetres: false);
        using var host = new TestHost();
        var ioService = host.App.Container.Resolve<IIOService>();

        await ioService.OpenAsync(path);

        // With metre units there is no wrapping container: the item holds the file info itself,
        // and the body sits on its only child.
        var item = ioService.GetLoadedItems().Single();
        Assert.Equal("slab", item.Name);
        Assert.NotNull(item.FindComponent<SceneItemFileInfo>());
        Assert.NotNull(Assert.Single(item.ChildEntities).FindComponent<StaticBody3D>());
    }

    [Fact]
    public async Task SplatAndPlyAreImportedDrawnInDepthModeAndExportedAsSplatAndCompressedPly()
    {
        var dir = TempDir();
        var path = WriteSplat(dir);
        using var host = new TestHost();
        // Cast to IOService because the setup and export methods are called on the concrete type.
        var ioService = (IOService)host.App.Container.Resolve<IIOService>();

        await ioService.OpenAsync(path);
        var item = ioService.GetLoadedItems().Single();
        // The item just opened becomes the selection.
        Assert.Same(item, ioService.Selected);
        Assert.Equal(FileType.GaussianSplat.ToString(), item.Tag);
        Assert.Equal("scan", item.Name);
        var gSplatScene = item.FindComponent<GSplatMesh>()!.GSplatScene;
        Assert.Equal(3, gSplatScene.NumSplats);
        // A freshly opened splat starts with the point renderer disabled.
        Assert.False(item.FindComponent<GSplatPointRenderer>()!.IsEnabled);

        // The render mode combo set to "Depth" and the alpha threshold slider, as the panel sets them.
        item.FindComponent<GSplatRenderer>()!.IsEnabled = true;
        item.FindComponent<GSplatPointRenderer>()!.IsEnabled = false;
        gSplatScene.RenderDepth = true;
        gSplatScene.AlphaThreshold = 0.5f;
        host.Frames(2);
        // Once frames have run, depth mode shows up as the DEPTH_AS_COLOR directive on the splat
        // material.
        Assert.Contains("DEPTH_AS_COLOR", gSplatScene.GSplatMaterial.ActiveDirectivesNames);
        // Wraps the material in GSplatEffect to read back the alpha threshold parameter it
        // received.
        Assert.Equal(0.5f, new Evergine.GaussianSplatting.Effects.GSplatEffect(gSplatScene.GSplatMaterial).ViewportParams_AlphaThreshold);

        // File > Export: setup, then the format the save dialog names.
        var splatPath = Path.Combine(dir, "out.splat");
        var plyPath = Path.Combine(dir, "out.ply");
        // Setup is called again before each export, matching the order the menu uses.
        ioService.SetupGaussianSplatExport();
        ioService.ExportSelectedGaussianSplatAsSplat(splatPath);
        ioService.SetupGaussianSplatExport();
        ioService.ExportSelectedGaussianSplatAsCompressedPLY(plyPath);
        // A .splat export of an unchanged import reproduces the source bytes exactly.
        Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(splatPath));

        await ioService.OpenAsync(plyPath);
        // Single is given a name predicate because "scan" is still loaded; the reopened item is
        // named after the file stem "out".
        var reopened = ioService.GetLoadedItems().Single(e => e.Name == "out");
        Assert.Equal(3, reopened.FindComponent<GSplatMesh>()!.GSplatScene.NumSplats);

        // File > Open of a binary PLY splat.
        await ioService.OpenAsync(WritePly(dir));
        var ply = ioService.GetLoadedItems().Single(e => e.Name == "room");
        Assert.Same(ply, ioService.Selected);
        Assert.Equal(3, ply.FindComponent<GSplatMesh>()!.GSplatScene.NumSplats);
        // Runs frames with both splat items loaded.
        host.Frames(2);
    }

    [Fact]
    public void ProjectOfFourItemsIsSavedClearedAndReopenedWithTheirTransformsAndRanges()
    {
        var dir = TempDir();
        // The main cloud has 10 points; the two others below have 5 and 7, for 22 in total.
        var cloudPath = OpenTests.WritePcd(Enumerable.Range(0, 10).Select(i => new Vector3(i, 0, 1)).ToArray());
        // The other two come from different folders under one file name.
        var otherClouds = new[] { 5, 7 }.Select(n =>
        {
            // Both clouds are named scan.pcd, in the folders from5 and from7.
            var path = Path.Combine(dir, $"from{n}", "scan.pcd");
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.Move(OpenTests.WritePcd(Enumerable.Range(0, n).Select(i => new Vector3(0, i, 2)).ToArray()), path);
            return path;
        }).ToArray();
        var splatPath = WriteSplat(dir);
        using var host = new TestHost();
        var ioService = host.App.Container.Resolve<IIOService>();
        var sceneManager = SceneOf(host).Managers.FindManager<SceneEntitiesManager>()!;

        // Opens in the order main cloud, from5 cloud, from7 cloud, then the splat.
        foreach (var path in otherClouds.Prepend(cloudPath).Append(splatPath))
        {
            OpenTests.Open(host, path);
        }

        Assert.True(OpenTests.Until(host, () => sceneManager.GetPointCloudEntities().All(e => e.FindComponent<PointCloudDrawable>()!.IsPointCloudLoaded)));
        // Moves the splat and hides the first cloud, so the save has a changed transform and a
        // changed visibility to restore.
        sceneManager.GetGaussianSplatsEntities().Single().FindComponent<Transform3D>()!.Position = new Vector3(7, 8, 9);
        sceneManager.GetPointCloudEntities().First().IsEnabled = false;

        // Save Project as... <dir>/site.typh writes <dir>/site/site.typh.
        sceneManager.CurrentProjectPath = Path.Combine(dir, "site", "site.typh");
        // File.Create does not create folders, so the project folder is made first.
        Directory.CreateDirectory(Path.Combine(dir, "site"));
        using (var stream = File.Create(sceneManager.CurrentProjectPath))
        {
            sceneManager.SerializeScene(stream);
        }

        // Saving copies each cloud into a PointClouds subfolder of the project folder, keeping its
        // file stem.
        var cloudCopy = Path.Combine(dir, "site", "PointClouds", Path.GetFileNameWithoutExtension(cloudPath) + ".pcd");
        Assert.True(File.Exists(cloudCopy));
        // The splat is copied byte for byte into a GaussianSplats subfolder.
        Assert.Equal(File.ReadAllBytes(splatPath), File.ReadAllBytes(Path.Combine(dir, "site", "GaussianSplats", "scan.splat")));

        // File > New.
        sceneManager.ClearScene();
        sceneManager.CurrentProjectPath = null;
        // Clearing the scene leaves IIOService with no loaded items.
        Assert.Empty(ioService.GetLoadedItems());

        // Opened, then opened again over its loaded items: each cloud's range [BufferOffset,
        // BufferOffset + NumPoints) follows the one before from 0, none overlaps another.
        for (int open = 0; open < 2; open++)
        {
            OpenTests.Open(host, Path.Combine(dir, "site", "site.typh"));
            // Waits until all four items exist and the splat is back at (7,8,9).
            Assert.True(OpenTests.Until(host, () => ioService.GetLoadedItems().Count == 4 && sceneManager.GetGaussianSplatsEntities().Single().FindComponent<Transform3D>()!.Position == new Vector3(7, 8, 9)));
            // Reopened items point at the copies inside the project folder, not at the original
            // files.
            var cloud = sceneManager.GetPointCloudEntities().Single(e => e.FindComponent<SceneItemFileInfo>()!.FilePath == cloudCopy);
            Assert.True(OpenTests.Until(host, () => sceneManager.GetPointCloudEntities().All(e => e.FindComponent<PointCloudDrawable>()!.IsPointCloudLoaded)));
            Assert.Equal(10u, cloud.FindComponent<PointCloudDrawable>()!.LoadedPoints);
            // Which cloud takes the saved visibility is a known limit (README): matched by position.
            Assert.Single(sceneManager.GetPointCloudEntities(), e => !e.IsEnabled);
            // Sorts the clouds by offset and folds a running end: each offset must equal the
            // previous end, and any gap or overlap forces uint.MaxValue. The result must be 10 + 5
            // + 7 = 22.
            Assert.True(OpenTests.Until(host, () => sceneManager.GetPointCloudEntities().Select(e => e.FindComponent<PointCloudDrawable>()!).OrderBy(c => c.BufferOffset)
                .Aggregate(0u, (end, c) => c.BufferOffset == end ? end + c.NumPoints : uint.MaxValue) == 22u));
        }
    }

    [Fact]
    public void ProjectWithASegmentationIsReopenedWithIt()
    {
        var dir = TempDir();
        var segmentationPath = Path.Combine(dir, "boxes.json");
        // A single labelled box with centre (1,2,3) and size 1.
        File.WriteAllText(segmentationPath, """[ { "label": 3, "center": [1, 2, 3], "size": [1, 1, 1] } ]""");
        using var host = new TestHost();
        var ioService = host.App.Container.Resolve<IIOService>();
        var sceneManager = SceneOf(host).Managers.FindManager<SceneEntitiesManager>()!;
        OpenTests.Open(host, segmentationPath);
        sceneManager.GetSegmentationEntities().Single().FindComponent<Transform3D>()!.Position = new Vector3(4, 5, 6);

        sceneManager.CurrentProjectPath = Path.Combine(dir, "site", "site.typh");
        Directory.CreateDirectory(Path.Combine(dir, "site"));
        using (var stream = File.Create(sceneManager.CurrentProjectPath))
        {
            sceneManager.SerializeScene(stream);
        }

        sceneManager.ClearScene();
        OpenTests.Open(host, sceneManager.CurrentProjectPath);
        // SingleOrDefault returns null while the project is still loading, so the ?. comparison
        // stays false until the box appears with its saved position.
        Assert.True(OpenTests.Until(host, () => sceneManager.GetSegmentationEntities().SingleOrDefault()?.FindComponent<Transform3D>()!.Position == new Vector3(4, 5, 6)));
        // The one loaded item holds just the box as its child.
        Assert.Single(ioService.GetLoadedItems().Single().ChildEntities);
    }

    [Fact]
    public void AfterFileNewALargerCloudIsDrawnFromTheStartOfItsRange()
    {
        using var host = new TestHost();
        var sceneManager = SceneOf(host).Managers.FindManager<SceneEntitiesManager>()!;
        // Opens two 10-point clouds, then clears the scene, waits ten frames and opens a 50-point
        // cloud.
        foreach (var count in new[] { 10, 10, 50 })
        {
            if (count == 50)
            {
                sceneManager.ClearScene();
                host.Frames(10);
            }

            OpenTests.Open(host, OpenTests.WritePcd(Enumerable.Range(0, count).Select(i => new Vector3(i, count, 1)).ToArray()));
            Assert.True(OpenTests.Until(host, () => sceneManager.GetPointCloudEntities().All(e => e.FindComponent<PointCloudDrawable>()!.IsPointCloudLoaded)));
            host.Frames(10);
        }

        // After the clear, the 50-point cloud starts at offset 0 instead of after the earlier 20
        // points.
        Assert.Equal(0u, sceneManager.GetPointCloudEntities().Single().FindComponent<PointCloudDrawable>()!.BufferOffset);
    }

    [Fact]
    public async Task ProjectItemsOutsideTheProjectFolderAreNotOpened()
    {
        var dir = TempDir();
        // A one-point cloud written outside the project folder.
        var outside = OpenTests.WritePcd(Vector3.Zero);
        Directory.CreateDirectory(Path.Combine(dir, "p"));
        // The relative path from folder p to the cloud leads out of p, so the project references
        // an item outside its folder.
        var relative = Path.GetRelativePath(Path.Combine(dir, "p"), outside);
        var project = Path.Combine(dir, "p", "p.typh");
        using (var stream = File.Create(project))
        {
            // Writes the project YAML directly with the serializer, bypassing SerializeScene.
            SerializerYaml.GetSerializer(typeof(TyphoonScene)).Serialize(stream, new TyphoonScene
            {
                Camera = new Typhoon.Features.Serialization.Camera { Transform = Matrix4x4.Identity },
                PointClouds = [new BaseData { Transform = Matrix4x4.Identity, Path = relative, Visible = true }],
                IFCModels = [],
                GaussianSplats = [],
                SegmentationObjects = [],
            });
        }

        using var host = new TestHost();
        var ioService = host.App.Container.Resolve<IIOService>();
        await ioService.OpenAsync(project);
        // SpinUntil returns false if nothing loads within 500 ms, which is the expected outcome
        // here.
        Assert.False(SpinWait.SpinUntil(() => ioService.GetLoadedItems().Count > 0, 500));
    }

    /// <summary>
    /// An alert service that only records the message of each Show call.
    /// </summary>
    private sealed class RecordingAlertService : IAlertService
    {
        public List<string> Messages { get; } = new();

        public void Show(string message, string title = null!) => this.Messages.Add(message);

        /// <summary>
        /// Always answers false, the same result as pressing cancel.
        /// </summary>
        public Task<bool> ShowAcceptCancel(string message, string acceptString, string cancelString, string title = null!) => Task.FromResult(false);
    }
}
