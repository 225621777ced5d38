/*
 * Records the end of a drag of an area measurement point. It is built after the point has been
 * moved: the point's current position becomes the Do target, and its stored pre-drag position
 * becomes the Undo target. Both Do and Undo rebuild the drawable's polygon mesh after placing the
 * point.
 */
using Evergine.Mathematics;
using Typhoon.Features.Undo;

namespace Typhoon.Features.Measurement.Commands;

public class MeasureSetAreaPointDragCommand : MeasureCommandBase
{
    private MeasurePoint mPoint;
    private Vector3 currentPosition;
    private Vector3 lastPosition;
    private AreaMeasurementDrawable drawable;

    public MeasureSetAreaPointDragCommand(AreaMeasurementDrawable drawable, MeasurePoint point)
    {
        this.drawable = drawable;
        this.mPoint = point;
        this.currentPosition = this.mPoint.Position;
        this.lastPosition = this.mPoint.RetrievePreDragPosition();
    }

    public override void Do()
    {
        this.mPoint.Place(this.currentPosition);
        // Clearing the flag ends the drag, so later pointer moves no longer affect this point.
        this.mPoint.IsDragging = false;
        this.drawable.UpdatePolygonMesh();
    }

    public override void Undo()
    {
        this.mPoint.Place(this.lastPosition);
        this.drawable.UpdatePolygonMesh();
    }
}
