/*
 * Emitter spawn modes: by rate, in bursts, or by distance.
 */
namespace Evergine.Framework.Particles.Enums
{
    public enum EmitterSpawn
    {
        Rate,
        Burst,
        Distance,
    }
}
