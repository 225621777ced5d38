/*
 * Four load states of a point cloud: Unloaded, Loading, Loaded and Unloading.
 */
namespace Typhoon.Features.ProgressiveRendering;

public enum PointCloudState
{
    Unloaded,
    Loading,
    Loaded,
    Unloading
}
