using PointCloud.Data;
using PointCloud.Data.DataTypes;

using System;

namespace PCD;

/// <summary>
/// Represents a set of points from a PCD format.
/// </summary>
internal class PCDPoints(ref CloudPoint[] points, int count) : IValueBufferSet
{
  private readonly CloudPoint[] points = points;


  /// <inheritdoc />
  public int CountMin => count;

  /// <inheritdoc />
  public CloudPoint[] Consume(int n)
  {
    // The pooled array itself is handed out when n covers all of it; otherwise the first n points
    // are copied.
    if (n == this.points.Length)
    {
      return this.points;
    }

    return points.AsSpan(0, n).ToArray();
  }
}
