/*
 * Byte-sized choice of compiling an effect profile: yes, no or per platform.
 */
namespace Evergine.Assets.Exporters
{
    public enum EffectProfileCompile : byte
    {
        Yes,
        No,
        ByPlatform
    }
}
