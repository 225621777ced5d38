/*
 * Opens a cloud with named labels through CloudScene.Open, then hides, adds, renames, merges and
 * recolours labels through UndoService. It checks Labels, LabelsColor and the visibility flags the
 * render batcher receives. The second test reads the drawable's private currentLabelGeneration
 * list by reflection to check that undoing a merge restores the generations of the labels after
 * it.
 */
using System.Reflection;
using Evergine.Mathematics;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.UI.Commands;
using Typhoon.Features.Undo;
using Xunit;

namespace Typhoon.Tests;

public class LabelsJobsTests
{
    [Fact]
    public void LegendHidesRecoloursRenamesAddsAndMergesLabelsUndoably()
    {
        using var host = CloudScene.Open(out var cloud, 10, "ground", "tree", "car");
        var undo = host.App.Container.Resolve<UndoService>();

        // The row's checkbox hides a label in what the cloud hands to the renderer.
        cloud.LabelsVisibility[1] = 0;
        // A frame must pass before the batcher holds the change; the flags run one per label, and
        // 0 hides "tree".
        host.Frames(1);
        Assert.Equal(new uint[] { 1, 0, 1 }, CloudScene.DrawContext(host).CloudRenderBatcher.PreviousBatch.Single().LabelVisibility);

        // Add label, then rename it, then drag it onto "tree".
        undo.Do(new AddLabelCommand(cloud, ["New label_0"]));
        // 3 is the index of the label being renamed.
        undo.Do(new EditLabelCommand(cloud, "New label_0", "bush", 3));
        Assert.Equal(new[] { "ground", "tree", "car", "bush" }, cloud.Labels);
        // Merging slot 3 into slot 1 removes "bush"; with generateUndoCommand the merge becomes an
        // undo step.
        cloud.MergeLabels(3, 1, generateUndoCommand: true);
        host.Frames(1);
        Assert.Equal(new[] { "ground", "tree", "car" }, cloud.Labels);

        var red = new Vector4(1, 0, 0, 1);
        var carColour = cloud.LabelsColor[2];
        // Both the new and the old colour are given, so undo can put the old one back.
        undo.Do(new EditColorLabelCommand(cloud, 2, red, carColour, "##car"));
        Assert.Equal(red, cloud.LabelsColor[2]);

        undo.Undo();
        Assert.Equal(carColour, cloud.LabelsColor[2]);
        // Undo runs in reverse: the colour, then the merge, which brings "bush" back, then the
        // rename and the add.
        undo.Undo();
        Assert.Equal(new[] { "ground", "tree", "car", "bush" }, cloud.Labels);
        undo.Undo();
        undo.Undo();
        host.Frames(2);
        Assert.Equal(new[] { "ground", "tree", "car" }, cloud.Labels);

        // The three redos replay the add, the rename and the merge, so the label count is three
        // again.
        undo.Redo();
        undo.Redo();
        undo.Redo();
        Assert.Equal(new[] { "ground", "tree", "car" }, cloud.Labels);
    }

    [Fact]
    public void UndoingAMergeGivesTheLaterLabelsBackTheirGenerations()
    {
        using var host = CloudScene.Open(out var cloud, 10, "g", "t", "c", "b", "x", "y", "z");
        var undo = host.App.Container.Resolve<UndoService>();
        var generations = (List<uint>)typeof(PointCloudDrawable).GetField("currentLabelGeneration", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(cloud)!;
        cloud.MergeLabels(6, 2, generateUndoCommand: true);
        cloud.MergeLabels(5, 2, generateUndoCommand: true);
        cloud.MergeLabels(4, 3, generateUndoCommand: true);
        // One entry per remaining label: "c" took "z" and "y" (2), and "b" took "x" (1).
        Assert.Equal(new uint[] { 0, 0, 2, 1 }, generations);

        // Merging "t" into "g" shifts the later labels down; undo must put their generations back
        // unchanged.
        cloud.MergeLabels(1, 0, generateUndoCommand: true);
        Assert.Equal(new[] { "g", "c", "b" }, cloud.Labels);
        undo.Undo();
        Assert.Equal(new[] { "g", "t", "c", "b" }, cloud.Labels);
        Assert.Equal(new uint[] { 0, 0, 2, 1 }, generations);

        // Dragged onto a later label, the lower slot survives under the target's name.
        cloud.MergeLabels(1, 3, generateUndoCommand: true);
        Assert.Equal(new[] { "g", "b", "c" }, cloud.Labels);
    }
}
