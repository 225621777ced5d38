/*
 * An undoable placement of one measure point at a fixed position. Do places the point there, and
 * Undo calls Reset on it rather than restoring an earlier position.
 */
using Evergine.Mathematics;

namespace Typhoon.Features.Measurement.Commands;

public class MeasurePlacePointCommand : MeasureCommandBase
{
    private MeasurePoint mPoint;
    private Vector3 position;

    public MeasurePlacePointCommand(MeasurePoint mPoint, Vector3 position)
    {
        this.mPoint = mPoint;
        this.position = position;
    }

    public override void Do()
    {
        this.mPoint.Place(this.position);
    }

    public override void Undo()
    {
        this.mPoint.Reset();
    }
}
