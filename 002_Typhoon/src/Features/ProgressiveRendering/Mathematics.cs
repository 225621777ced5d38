/*
 * Helpers for progressive point loading: an axis-aligned box around a point array and a permuted
 * index table built in parallel.
 */
using System.Threading.Tasks;
using Evergine.Mathematics;
using PointCloud.Data;

namespace Typhoon.Features.ProgressiveRendering;
static internal class Mathematics
{
    static internal BoundingBox CreateBoundingBoxFromPoints(CloudPoint[] points)
    {
        if (points is null)
            throw new System.ArgumentNullException();

        // Min starts at the largest float and max at the smallest, so an empty array returns an
        // inverted box with min above max.
        Vector3 min = new(float.MaxValue);
        Vector3 max = new(float.MinValue);

        for (int i = 0; i < points.Length; i++)
        {
            Vector3.Min(ref min, ref points[i].Position, out min);
            Vector3.Max(ref max, ref points[i].Position, out max);
        }


        return new BoundingBox(min, max);
    }

    static internal uint[] CreateDistributeIndices(uint length, ulong primeI64, uint loadIndex)
    {
        uint[] distributeIndices = new uint[length];
        var parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = System.Environment.ProcessorCount,
        };

        // Slot i holds PermuteI applied twice to loadIndex + i, cut to uint; each iteration writes
        // only its own slot.
        Parallel.For(0, (int)length, parallelOptions, (i) =>
        {
            ulong permutation = PrimeNumber.PermuteI(loadIndex + (ulong)i, primeI64);
            permutation = PrimeNumber.PermuteI(permutation, primeI64);

            distributeIndices[i] = (uint)permutation;
        });

        return distributeIndices;
    }
}
