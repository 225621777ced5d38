/*
 * An undoable toggle of an area measurement's closed state: Do closes the polygon with
 * SetClosePolygon(true), and Undo reopens it with false.
 */
namespace Typhoon.Features.Measurement.Commands;

public class MeasureClosePolygonCommand : MeasureCommandBase
{
    private AreaMeasurementDrawable drawable;

    public MeasureClosePolygonCommand(AreaMeasurementDrawable drawable)
    {
        this.drawable = drawable;
    }

    public override void Do()
    {
        this.drawable.SetClosePolygon(true);
    }

    public override void Undo()
    {
        this.drawable.SetClosePolygon(false);
    }
}
