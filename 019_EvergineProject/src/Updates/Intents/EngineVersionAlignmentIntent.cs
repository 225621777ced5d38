/*
 * Marker update request with no data, so only its type tells it apart from other intents.
 */
namespace Evergine.Project.Updates.Intents
{
    public class EngineVersionAlignmentIntent : UpdateIntent
    {
    }
}
