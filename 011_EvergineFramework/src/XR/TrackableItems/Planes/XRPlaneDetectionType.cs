/*
 * Plane orientations to detect; this is not a flags enum, so detecting both uses the separate
 * HorizontalAndVertical member.
 */
namespace Evergine.Framework.XR.TrackableItems.Planes
{
    public enum XRPlaneDetectionType
    {
        None,
        Horizontal,
        Vertical,
        HorizontalAndVertical,
    }
}
