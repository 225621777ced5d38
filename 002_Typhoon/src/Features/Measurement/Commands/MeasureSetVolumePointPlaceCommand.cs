/*
 * Places a new volume measurement vertex and rebuilds the hull mesh. Undo resets the point and
 * rebuilds, so the hull returns to its earlier shape. PlacePoint creates it with the raycast
 * position taken at click time.
 */
using Evergine.Mathematics;
using Typhoon.Features.Undo;

namespace Typhoon.Features.Measurement.Commands;

public class MeasureSetVolumePointPlaceCommand : MeasureCommandBase
{
    private MeasurePoint mPoint;
    private Vector3 mPosition;
    private VolumeMeasurementDrawable drawable;

    public MeasureSetVolumePointPlaceCommand(VolumeMeasurementDrawable drawable, MeasurePoint point, Vector3 position)
    {
        this.drawable = drawable;
        this.mPoint = point;
        this.mPosition = position;
    }

    public override void Do()
    {
        this.mPoint.Place(this.mPosition);
        this.drawable.UpdatePolygonMesh();
    }

    public override void Undo()
    {
        this.mPoint.Reset();
        this.drawable.UpdatePolygonMesh();
    }
}
