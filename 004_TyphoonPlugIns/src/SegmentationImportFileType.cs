/*
 * Segmentation import formats; Json is the only member.
 */
namespace Typhoon.PlugIns
{
    public enum SegmentationImportFileType
    {
        Json,
    }
}
