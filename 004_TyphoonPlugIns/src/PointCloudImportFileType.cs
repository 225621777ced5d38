/*
 * Names the five point cloud formats accepted for import.
 */
namespace Typhoon.PlugIns
{
    public enum PointCloudImportFileType
    {
        E57,
        LAS,
        LAZ,
        PCD,
        EPC,
    }
}
