/*
 * Checks, without a host, that undo and redo replay moves, that a new step drops the redo history,
 * and that clearing the measure steps leaves other steps alone. It also checks that version
 * comparison ignores suffixes and that the machine hash is repeatable. ManipulationCommand takes
 * the old position, rotation and scale, then the new ones, and Do applies the new values to the
 * transform.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Typhoon.Features.Manipulation;
using Typhoon.Features.Measurement.Commands;
using Typhoon.Features.Undo;
using Typhoon.Features.Versioning;
using Xunit;

namespace Typhoon.Tests;

public class JobsTests
{
    [Fact]
    public void MovesUndoAndRedoAndANewMoveDropsTheRedo()
    {
        var undo = new UndoService(NullLoggerFactory.Instance);
        var transform = new Transform3D();

        // Old values are the identity pose; the new ones are position (1, 2, 3) and scale 2.
        undo.Do(new ManipulationCommand(transform, Vector3.Zero, Quaternion.Identity, Vector3.One, new Vector3(1, 2, 3), Quaternion.Identity, new Vector3(2)));
        // The second move starts from the first one's end, so the steps chain.
        undo.Do(new ManipulationCommand(transform, new Vector3(1, 2, 3), Quaternion.Identity, new Vector3(2), new Vector3(5, 0, 0), Quaternion.Identity, new Vector3(2)));
        Assert.Equal(new Vector3(5, 0, 0), transform.Position);

        undo.Undo();
        Assert.Equal(new Vector3(1, 2, 3), transform.Position);
        undo.Redo();
        Assert.Equal(new Vector3(5, 0, 0), transform.Position);

        undo.Undo();
        // Two undos return to the first command's old values: zero position and unit scale.
        undo.Undo();
        Assert.Equal(Vector3.Zero, transform.Position);
        Assert.Equal(Vector3.One, transform.Scale);
        // Doing a step after undoing discards everything waiting to be redone.
        undo.Do(new ManipulationCommand(transform, Vector3.Zero, Quaternion.Identity, Vector3.One, new Vector3(0, 9, 0), Quaternion.Identity, Vector3.One));
        Assert.False(undo.CanRedo);
    }

    [Fact]
    public void DroppingTheMeasureStepsKeepsAnUndoneMoveToRedo()
    {
        var undo = new UndoService(NullLoggerFactory.Instance);
        var transform = new Transform3D();
        // The measure step sits below the move, so once the move is undone, clearing the measure
        // steps leaves nothing to undo but keeps the move to redo.
        undo.Do(new MeasureCommandBase());
        undo.Do(new ManipulationCommand(transform, Vector3.Zero, Quaternion.Identity, Vector3.One, new Vector3(1, 2, 3), Quaternion.Identity, Vector3.One));
        undo.Undo();

        // Switching a measuring tool off drops its steps.
        undo.Clear<MeasureCommandBase>();
        Assert.False(undo.CanUndo);
        undo.Redo();
        Assert.Equal(new Vector3(1, 2, 3), transform.Position);
    }

    [Theory]
    [InlineData("1.2.0.0-demo", "1.10.0.0", VersionComparison.Older)]
    [InlineData("2.0.0.0-debug", "2.0.0.0", VersionComparison.Same)]
    [InlineData("3.1.0.0", "3.0.9.0", VersionComparison.Newer)]
    public void UpdateCheckComparesVersionsWithoutTheirSuffix(string own, string latest, VersionComparison expected)
    {
        Assert.Equal(expected, new VersioningService().CompareVersions(own, latest));
    }

    [Fact]
    public void MachineHashIsStableAndNamesNoMachineData()
    {
        var hash = MyApplication.GetMachineHash();
        Assert.Equal(hash, MyApplication.GetMachineHash());
        // 64 lowercase hex digits, the same on every call.
        Assert.Matches("^[0-9a-f]{64}$", hash);
        Assert.DoesNotContain(Environment.MachineName.ToLowerInvariant(), hash);
    }
}
