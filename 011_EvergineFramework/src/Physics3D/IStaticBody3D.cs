namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// A body that does not move: it has no mass, velocity or forces.
    /// </summary>
    public interface IStaticBody3D : IPhysicBody3D
    {
    }
}
