/*
 * Empty abstract base that every intent class derives from, so all intents can be handled as one
 * type.
 */
namespace Evergine.Project.Updates.Intents
{
    public abstract class UpdateIntent
    {
    }
}
