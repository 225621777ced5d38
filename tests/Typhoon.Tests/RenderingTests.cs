/*
 * Checks that CloudRenderBatcher concatenates the per-cloud label arrays, gives each cloud its
 * offset into them, and flags clouds that carry their own label colours. It also checks that a
 * render is requested only when a frame's batches differ from the previous frame's, which is
 * closed by EndRenderBatching.
 */
using Evergine.Mathematics;
using Typhoon.Features.ProgressiveRendering;
using Xunit;

namespace Typhoon.Tests;

public class RenderingTests
{
    [Fact]
    public void BatcherLaysLabelsOfCloudsOneAfterTheOtherAndAsksForARenderOnlyOnChange()
    {
        var batcher = new CloudRenderBatcher();
        var first = new RenderBatch { StartIndex = 0, EndIndex = 10, WorldMatrix = Matrix4x4.Identity, LabelColor = [Vector4.One, new Vector4(1, 0, 0, 1)], LabelVisibility = [1, 0] };
        var second = new RenderBatch { StartIndex = 10, EndIndex = 25, WorldMatrix = Matrix4x4.Identity, LabelVisibility = [1, 1, 1] };

        batcher.AddRenderBatch(first);
        batcher.AddRenderBatch(second);
        var data = batcher.GetCloudData();
        // The end index of the last batch added, 25.
        Assert.Equal(25u, batcher.RenderBatchEndIndex);
        // The first cloud has two labels, so the second cloud's labels start at offset 2.
        Assert.Equal(new[] { 0u, 2u }, data.Select(d => d.LabelOffset));
        // Only the first batch sets LabelColor.
        Assert.Equal(new[] { 1u, 0u }, data.Select(d => d.UseLabelColor));
        // The 2 flags of the first cloud, then the 3 of the second.
        Assert.Equal(new uint[] { 1, 0, 1, 1, 1 }, batcher.GetLabelVisibility(5));
        Assert.Equal(new Vector4(1, 0, 0, 1), batcher.GetLabelColors(5)[1]);
        Assert.True(batcher.RenderRequired());

        // The same clouds next frame need no new render; a moved one does.
        batcher.EndRenderBatching();
        batcher.AddRenderBatch(first);
        batcher.AddRenderBatch(second);
        Assert.False(batcher.RenderRequired());
        batcher.EndRenderBatching();
        batcher.AddRenderBatch(first);
        // Only the world matrix changes, and that alone requires a render.
        second.WorldMatrix = Matrix4x4.CreateTranslation(new Vector3(1, 0, 0));
        batcher.AddRenderBatch(second);
        Assert.True(batcher.RenderRequired());
    }
}
