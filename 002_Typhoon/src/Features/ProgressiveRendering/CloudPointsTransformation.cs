using Evergine.Mathematics;
using PointCloud.Data;

namespace Typhoon.Features.ProgressiveRendering;

/// <summary>
/// Moves points read back from the GPU by a transform, in place.
/// </summary>
internal static class CloudPointsTransformation
{
    internal static unsafe void Apply(CloudPoint* points, uint count, Matrix4x4 transform)
    {
        for (uint i = 0; i < count; i++)
        {
            points[i].Position = Vector3.Transform(points[i].Position, transform);
        }
    }
}
