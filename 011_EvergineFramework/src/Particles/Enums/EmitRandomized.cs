/*
 * Three emission randomization settings, ranging from off to full.
 */
namespace Evergine.Framework.Particles.Enums
{
    public enum EmitRandomized
    {
        EmitRandomizedOff,
        EmitRandomized,
        EmitFullRandomized,
    }
}
