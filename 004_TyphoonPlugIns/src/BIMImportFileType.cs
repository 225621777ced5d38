/*
 * Lists the BIM model import formats; Ifc is the only member.
 */
namespace Typhoon.PlugIns
{
    public enum BIMImportFileType
    {
        Ifc,
    }
}
