namespace Evergine.Framework.XR.Interaction
{
    /// <summary>
    /// The state of a spatial input source, stored by the platform input manager before it fires a
    /// source event.
    /// </summary>
    public struct SpatialState
    {
    }
}
