/*
 * The two point cloud formats available for export: E57 and PCD.
 */
namespace Typhoon.PlugIns
{
    public enum PointCloudExportFileType
    {
        E57,
        PCD,
    }
}
