/*
 * Mouse cursor shapes; Unknown is 0, so an unset value reads as Unknown.
 */
namespace Evergine.Common.Input.Mouse
{
    public enum CursorTypes
    {
        Unknown,
        None,
        Arrow,
        IBeam,
        Wait,
        Crosshair,
        WaitArrow,
        Sizing,
        No,
        Hand
    }
}
