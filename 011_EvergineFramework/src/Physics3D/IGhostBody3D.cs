namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// A body that tracks its overlaps without a contact response, used by character controllers.
    /// </summary>
    public interface IGhostBody3D : IPhysicBody3D
    {
    }
}
