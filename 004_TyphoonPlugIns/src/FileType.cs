/*
 * Kinds of content a loaded file can hold, one of which SceneItemFileInfo records.
 */
namespace Typhoon.PlugIns
{
    public enum FileType
    {
        PointCloud,
        IFCModel,
        GaussianSplat,
        Segmentation,
    }
}
