/*
 * Lifecycle states of a work action; None is 0, the value before any state is assigned.
 */
namespace Evergine.Framework.Services
{
    public enum WorkActionState
    {
        None,
        Running,
        Aborted,
        Waiting,
        Finished,
    }
}
