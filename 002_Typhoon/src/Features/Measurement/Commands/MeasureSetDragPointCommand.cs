/*
 * A drag record with no drawable attached. On construction it captures the point's current
 * position and its stored pre-drag position, and it moves the point between the two. It neither
 * clears IsDragging nor rebuilds any mesh.
 */
using Evergine.Mathematics;

namespace Typhoon.Features.Measurement.Commands;

internal class MeasureSetDragPointCommand : MeasureCommandBase
{
    private MeasurePoint mPoint;
    private Vector3 currentPosition;
    private Vector3 lastPosition;

    public MeasureSetDragPointCommand(MeasurePoint point)
    {
        this.mPoint = point;
        this.currentPosition = this.mPoint.Position;
        this.lastPosition = this.mPoint.RetrievePreDragPosition();
    }

    public override void Do()
    {
        this.mPoint.Place(this.currentPosition);
    }

    public override void Undo()
    {
        this.mPoint.Place(this.lastPosition);
    }
}
