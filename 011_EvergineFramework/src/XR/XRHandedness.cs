/*
 * Which hand a source belongs to; Undefined is 0, the default value.
 */
namespace Evergine.Framework.XR
{
    public enum XRHandedness
    {
        Undefined = 0,
        LeftHand,
        RightHand,
    }
}
