/*
 * Keeps a camera pose and splat transform, and asks the native sorter created in Init to write a
 * splat order into a reused array, then raises OrderUpdated with that array. SetCamera only stages
 * values. Update moves the staged values into the current ones, skips the native sort when nothing
 * changed past a small threshold, and records the pose it sorted for. StartLoop polls Update on a
 * thread-pool task until StopLoop cancels it.
 */
using Evergine.Mathematics;
using Evergine.GSplatNativeSharp;

namespace Evergine.GaussianSplatting.Sorter;

/// <summary>
/// Represents an implementation of the <see cref="IGSplatSorter"/> interface.
/// Splats are sorted using native C++ code.
/// </summary>
public class GSplatNativeSorter : IGSplatSorter
{
    /// <summary>
    /// Written by SetCamera and taken by the next Update; pendingChanges marks that a new set is
    /// waiting.
    /// </summary>
    private Matrix4x4 pendingGSplatTransform;
    private Vector3 pendingCameraPosition;
    private Vector3 pendingCameraDirection;
    private bool pendingChanges;

    private Vector3 cameraPosition;
    private Vector3 cameraDirection;
    private Matrix4x4 gsplatTransform;
    /// <summary>
    /// Pose of the last sort, compared with the current pose to decide whether to sort again.
    /// </summary>
    private Vector3 lastCameraPosition;
    private Vector3 lastCameraDirection;
    private Matrix4x4 lastGSplatTransform;
    private bool forceUpdate;
    private uint centersSize;

    /// <summary>
    /// Filled by the native sort and passed to OrderUpdated; its length is bufferSize, while the
    /// sort is told to write centersSize entries.
    /// </summary>
    private uint[] order;
    private CancellationTokenSource cancellationTokenSource = null;
    private nint nativeSplatSorter;

    /// <summary>
    /// Initializes a new instance of the <see cref="GSplatNativeSorter"/> class.
    /// </summary>
    public GSplatNativeSorter()
    {
        // A zero direction is 1 away from any unit direction, so the first Update after SetCamera
        // with a nonzero direction always sorts.
        this.lastCameraPosition = Vector3.Zero;
        this.lastCameraDirection = Vector3.Zero;
        this.lastGSplatTransform = Matrix4x4.Identity;
    }

    private bool ShouldUpdateCamera()
    {
        // Example: moving the camera 0.0005 units with direction and transform unchanged gives
        // false, so no sort.
        return this.forceUpdate ||
            Vector3.Distance(this.cameraPosition, this.lastCameraPosition) > 0.001f ||
            Vector3.Distance(this.cameraDirection, this.lastCameraDirection) > 0.001f ||
            !this.gsplatTransform.Equals(this.lastGSplatTransform);
    }

    /// <inheritdoc/>
    public event Action<uint[]> OrderUpdated;

    /// <inheritdoc/>
    public bool IsMultithread => true;

    /// <inheritdoc/>
    public void Init(nint centersPtr, uint stride, uint centersSize, uint bufferSize)
    {
        this.nativeSplatSorter = GSplatNative.InitSorter(centersPtr, stride, centersSize);
        this.order = new uint[bufferSize];
        this.centersSize = centersSize;
    }

    /// <inheritdoc/>
    public void Destroy()
    {
        // The handle is reset to zero afterwards, so a second Destroy skips the native call.
        if (this.nativeSplatSorter != nint.Zero)
        {
            GSplatNative.DestroySorter(this.nativeSplatSorter);
            this.nativeSplatSorter = nint.Zero;
        }

        // With order null, later Update calls return false before reaching the native sorter.
        this.order = null;
        this.cameraPosition = default;
        this.cameraDirection = default;
        this.gsplatTransform = default;
        this.lastCameraPosition = default;
        this.lastCameraDirection = default;
        this.lastGSplatTransform = default;
    }

    /// <inheritdoc/>
    public void SetCamera(Matrix4x4 gsplatTransform, Vector3 position, Vector3 direction, bool forceUpdate = false)
    {
        this.pendingCameraPosition = position;
        this.pendingCameraDirection = direction;
        this.pendingGSplatTransform = gsplatTransform;
        this.pendingChanges = true;

        // Sorts at once on the caller's thread, alongside any running loop.
        if (forceUpdate)
        {
            _ = this.Update();
        }
    }

    /// <inheritdoc/>
    public void StartLoop()
    {
        this.cancellationTokenSource = new CancellationTokenSource();
        CancellationToken cancelToken = this.cancellationTokenSource.Token;
        // The 5 ms pause happens only when Update did not sort, so while the camera keeps moving
        // it sorts back to back.
        _ = Task.Run(async () =>
        {
            while (!cancelToken.IsCancellationRequested)
            {
                bool updated = await this.Update();
                if (!updated)
                {
                    await Task.Delay(5);
                }
            }
        }, cancelToken);
    }

    /// <inheritdoc/>
    public void StopLoop()
    {
        // Cancellation is checked only at the top of each pass, so a sort under way still finishes
        // and raises OrderUpdated.
        this.cancellationTokenSource?.Cancel();
        this.cancellationTokenSource = null;
    }

    /// <inheritdoc/>
    public Task<bool> Update()
    {
        // Only the latest staged pose survives; poses staged by earlier SetCamera calls are
        // overwritten before this copy.
        if (this.pendingChanges)
        {
            this.cameraPosition = this.pendingCameraPosition;
            this.cameraDirection = this.pendingCameraDirection;
            this.cameraDirection.Normalize();
            this.gsplatTransform = this.pendingGSplatTransform;
            this.pendingChanges = false;
        }

        if (this.order == null || !this.ShouldUpdateCamera())
        {
            return Task.FromResult(false);
        }

        this.lastCameraPosition = this.cameraPosition;
        this.lastCameraDirection = this.cameraDirection;
        this.lastGSplatTransform = this.gsplatTransform;
        this.forceUpdate = false;

        GSplatNative.Sort(
            this.nativeSplatSorter,
            this.cameraPosition.X, this.cameraPosition.Y, this.cameraPosition.Z,
            this.cameraDirection.X, this.cameraDirection.Y, this.cameraDirection.Z,
            this.order,
            (int)this.centersSize);
        // Subscribers get the same array on every sort, so its contents change with the next sort.
        this.OrderUpdated?.Invoke(this.order);
        return Task.FromResult(true);
    }
}
