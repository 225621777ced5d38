/*
 * Three random precision levels: low, medium and high.
 */
namespace Evergine.Framework.Particles.Enums
{
    public enum RandomPrecissionEnum
    {
        Low,
        Medium,
        High,
    }
}
