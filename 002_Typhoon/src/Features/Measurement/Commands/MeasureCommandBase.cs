/*
 * A base for measurement undo commands whose Do and Undo do nothing. The volume drawable clears
 * all commands of this type from the undo service at once.
 */
using Typhoon.Features.Undo;

namespace Typhoon.Features.Measurement.Commands;

public class MeasureCommandBase : IUndoCommand
{
    public virtual void Do()
    {
    }

    public virtual void Undo()
    {
    }
}
