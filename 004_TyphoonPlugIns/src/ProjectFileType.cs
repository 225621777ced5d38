/*
 * Project file formats; Typh is the only member.
 */
namespace Typhoon.PlugIns
{
    public enum ProjectFileType
    {
        Typh,
    }
}
