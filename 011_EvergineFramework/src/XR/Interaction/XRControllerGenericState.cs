namespace Evergine.Framework.XR.Interaction
{
    /// <summary>
    /// The state of a generic XR controller, one per hand, filled by the platform input manager.
    /// </summary>
    public struct XRControllerGenericState
    {
    }
}
