/*
 * Describes a PCD source as a single scan, named after the file, with one viewpoint.
 */
using Evergine.Mathematics;

using PointCloud.Data.PointBase;

namespace PCD;
internal class PCDHeader(string fileName, Vector3 viewpoint) : ICloudHeader
{
  public int ScanCount { get; } = 1;

  public string[] ScanNames { get; } = [fileName];

  public Vector3[] ScanPoints { get; } = [viewpoint];
}
