/*
 * Writes a two-object segmentation JSON file to the temp folder and opens it. It checks that the
 * file becomes one item tagged Segmentation with one child per object, each carrying a
 * SegmentationBBDrawable. Each box gets its object's label, and its local position is the object's
 * centre.
 */
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Typhoon.Features.Segmentation;
using Typhoon.PlugIns;
using Xunit;

namespace Typhoon.Tests;

public class SegmentationTests
{
    [Fact]
    public void SegmentationFileBecomesOneItemWithALabelledBoxPerObject()
    {
        // The README's format: { "label": <int>, "center": [x, y, z], "size": [x, y, z] }.
        var path = Path.Combine(Path.GetTempPath(), $"seg-{Guid.NewGuid()}.json");
        // Two objects, so two boxes, in file order.
        File.WriteAllText(path, """[ { "label": 3, "center": [1, 2, 3], "size": [0.5, 1, 0.5] }, { "label": 7, "center": [0, 0, 0], "size": [2, 1, 1] } ]""");
        using var host = new TestHost();

        var ioService = host.App.Container.Resolve<IIOService>();
        OpenTests.Open(host, path);

        var item = ioService.GetLoadedItems().Single();
        Assert.Equal(FileType.Segmentation.ToString(), item.Tag);
        var boxes = item.ChildEntities.Select(e => e.FindComponent<SegmentationBBDrawable>()!).ToArray();
        Assert.Equal(new[] { 3, 7 }, boxes.Select(b => b.Label));
        // The object's "center" becomes the box entity's local position.
        Assert.Equal(new Vector3(1, 2, 3), boxes[0].Owner.FindComponent<Transform3D>()!.LocalPosition);
    }
}
