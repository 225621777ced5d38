/*
 * Sorter contract used by the scene. Init receives a pointer to the splat centers, their stride,
 * their count and a buffer size; SetCamera supplies the transform and view. A new order is
 * reported through OrderUpdated as a uint array.
 */
using Evergine.Mathematics;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Evergine.GaussianSplatting.Sorter;

public interface IGSplatSorter
{
    /// <summary>
    /// Raised when the sorted array is updated.
    /// </summary>
    event Action<uint[]> OrderUpdated;

    bool IsMultithread { get; }
    void Init(nint centersPtr, uint stride, uint centersSize, uint bufferSize);
    void SetCamera(Matrix4x4 gsplatTransform, Vector3 position, Vector3 direction, bool forceUpdate = false);
    void StartLoop();
    Task<bool> Update();
    void StopLoop();
    void Destroy();
}
