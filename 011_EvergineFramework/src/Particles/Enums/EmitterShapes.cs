/*
 * Lists the six emitter shapes, from a point to an entity or an edge.
 */
namespace Evergine.Framework.Particles.Enums
{
    public enum EmitterShapes
    {
        Point,
        Sphere,
        Box,
        Circle,
        Entity,
        Edge,
    }
}
