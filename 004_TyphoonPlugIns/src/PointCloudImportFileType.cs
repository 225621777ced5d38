namespace Typhoon.PlugIns
{
    /// <summary>
    /// Point cloud formats accepted for import.
    /// </summary>
    public enum PointCloudImportFileType
    {
        E57,
        EPC,
        LAS,
        LAZ,
        PCD,
    }
}
