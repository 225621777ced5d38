/*
 * Whether a parameter is a constant or random between two constants.
 */
namespace Evergine.Framework.Particles.Enums
{
    public enum ParameterMode
    {
        Constant,
        RandomBetweenTwoConstants,
    }
}
