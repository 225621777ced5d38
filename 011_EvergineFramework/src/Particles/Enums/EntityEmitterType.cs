/*
 * Entity emitter types: per vertex or per triangle.
 */
namespace Evergine.Framework.Particles.Enums
{
    public enum EntityEmitterType
    {
        Vertex,
        Triangle,
    }
}
