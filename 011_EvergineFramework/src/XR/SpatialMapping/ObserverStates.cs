/*
 * Spatial mapping observer states; Running is 0, so a default-initialized value reads as Running.
 */
namespace Evergine.Framework.XR.SpatialMapping
{
    public enum ObserverStates
    {
        Running = 0,
        Stopped,
    }
}
