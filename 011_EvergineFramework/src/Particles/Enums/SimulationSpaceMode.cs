/*
 * Simulation space for particles: world or local.
 */
namespace Evergine.Framework.Particles.Enums
{
    public enum SimulationSpaceMode
    {
        World,
        Local,
    }
}
