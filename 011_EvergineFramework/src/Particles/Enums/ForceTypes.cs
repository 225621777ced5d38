/*
 * Force kinds: point or entity attractors, wind, and drag.
 */
namespace Evergine.Framework.Particles.Enums
{
    public enum ForceTypes
    {
        PointAttractor,
        EntityAttractor,
        Wind,
        Drag,
    }
}
