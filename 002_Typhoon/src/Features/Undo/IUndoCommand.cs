/*
 * Command pair: Do applies a change and Undo reverts it.
 */
namespace Typhoon.Features.Undo;

public interface IUndoCommand
{
    void Do();
    void Undo();
}
