/*
 * Sorts splats in managed code by their projection onto the camera direction, using a counting
 * sort over a limited number of buckets. Init copies centers out of unmanaged memory at the given
 * stride, groups them into chunks of 256 with bounding spheres, and sizes the bucket tables from
 * the center count. Each Update that sees a change projects the scene bounds to get a depth range
 * and gives more buckets to depth slices that more chunks cover. It then gives each center a
 * bucket and writes the counting-sort result into order before raising OrderUpdated. StartLoop
 * polls Update from a background task.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting.Sorter;

/// <summary>
/// Sorter implementation of the gsplats using depth-based sorting.
/// </summary>
public class GSplatSorter : IGSplatSorter
{
    #region Constants

    /// <summary>
    /// Limits on the bucket key width chosen by UpdateCompareParams.
    /// </summary>
    private const int MinCompareBits = 10;
    private const int MaxCompareBits = 20;

    /// <summary>
    /// Centers per chunk, and the number of equal depth bins the range is cut into before buckets
    /// are shared out.
    /// </summary>
    private const int ChunkSize = 256;
    private const int NumBins = 32;

    #endregion

    #region Fields

    private Vector3[] centers;
    /// <summary>
    /// One bounding sphere per chunk: XYZ is the center of the chunk's box and W is half its
    /// diagonal.
    /// </summary>
    private Vector4[] chunks;
    private Vector3 boundMin;
    private Vector3 boundMax;

    private Vector3 cameraPosition;
    private Vector3 cameraDirection;
    private Matrix4x4 gsplatTransform;
    private Vector3 lastCameraPosition;
    private Vector3 lastCameraDirection;
    private Matrix4x4 lastGSplatTransform;

    private bool pendingChanges;

    private int compareBits;
    private int bucketCount;
    private uint[] order;
    /// <summary>
    /// Bucket index per center, the counting-sort key; countBuffer holds per-bucket counts, then
    /// prefix sums, then write positions.
    /// </summary>
    private int[] distances;
    private int[] countBuffer;
    /// <summary>
    /// Per-bin chunk coverage, bucket share and first bucket, rebuilt on each sort.
    /// </summary>
    private int[] binCount;
    private int[] binBase;
    private int[] binDivider;
    private CancellationTokenSource cts;

    #endregion

    #region IGSplatSorter

    /// <inheritdoc/>
    public event Action<uint[]> OrderUpdated;

    /// <inheritdoc/>
    public bool IsMultithread => false;

    /// <inheritdoc/>
    public void Init(nint centersPtr, uint stride, uint centersSize, uint bufferSize)
    {
        int centerCount = (int)centersSize;
        this.centers = new Vector3[centerCount];
        for (int i = 0; i < centerCount; i++)
        {
            // Stride is in bytes and is widened to long before multiplying, so large offsets don't
            // overflow int.
            this.centers[i] = Marshal.PtrToStructure<Vector3>((nint)(centersPtr + (i * (long)stride)));

            // Protection against invalid values (NaN or Inf)
            if (!float.IsFinite(this.centers[i].X) || !float.IsFinite(this.centers[i].Y) || !float.IsFinite(this.centers[i].Z))
            {
                this.centers[i] = Vector3.Zero;
            }
        }

        this.ComputeBoundsAndChunks();
        this.distances = new int[centerCount];
        this.order = new uint[bufferSize];
        // Must run before countBuffer is allocated, which uses bucketCount.
        this.UpdateCompareParams(centerCount);
        this.countBuffer = new int[this.bucketCount];
        this.binCount = new int[NumBins];
        this.binBase = new int[NumBins];
        this.binDivider = new int[NumBins];
        // Makes the first Update sort even before SetCamera is called.
        this.pendingChanges = true;
    }

    /// <inheritdoc/>
    public void Destroy()
    {
        this.StopLoop();
        this.centers = null;
        this.chunks = null;
        this.distances = null;
        this.order = null;
        this.countBuffer = null;
        this.binCount = null;
        this.binBase = null;
        this.binDivider = null;
        this.pendingChanges = false;
        this.cts = null;
    }

    /// <inheritdoc/>
    public void SetCamera(Matrix4x4 gsplatTransform, Vector3 pos, Vector3 dir, bool force = false)
    {
        // Writes straight into the fields Update reads, with no staging, and normalizes the
        // direction here.
        this.gsplatTransform = gsplatTransform;
        this.cameraPosition = pos;
        this.cameraDirection = dir;
        this.cameraDirection.Normalize();
        this.pendingChanges = true;
        if (force)
        {
            _ = this.Update();
        }
    }

    /// <inheritdoc/>
    public void StartLoop()
    {
        this.cts = new CancellationTokenSource();
        CancellationToken token = this.cts.Token;
        _ = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                if (!await this.Update())
                {
                    await Task.Delay(5).ConfigureAwait(false);
                }
            }
        }, token);
    }

    /// <inheritdoc/>
    public void StopLoop()
    {
        // The token source is kept, so a second StopLoop cancels the same source again.
        this.cts?.Cancel();
    }

    #endregion

    #region Private methods

    private void ComputeBoundsAndChunks()
    {
        int centerCount = this.centers.Length;
        if (centerCount == 0)
        {
            this.boundMin = Vector3.Zero;
            this.boundMax = Vector3.Zero;
            this.chunks = Array.Empty<Vector4>();
            return;
        }

        this.boundMin = new Vector3(float.MaxValue);
        this.boundMax = new Vector3(float.MinValue);
        int numChunks = (centerCount + ChunkSize - 1) / ChunkSize;
        this.chunks = new Vector4[numChunks];

        for (int c = 0; c < numChunks; c++)
        {
            int start = c * ChunkSize;
            int end = Math.Min(centerCount, start + ChunkSize);
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);

            for (int i = start; i < end; i++)
            {
                ref Vector3 v = ref this.centers[i];
                min.X = Math.Min(min.X, v.X);
                min.Y = Math.Min(min.Y, v.Y);
                min.Z = Math.Min(min.Z, v.Z);
                max.X = Math.Max(max.X, v.X);
                max.Y = Math.Max(max.Y, v.Y);
                max.Z = Math.Max(max.Z, v.Z);

                this.boundMin.X = Math.Min(this.boundMin.X, v.X);
                this.boundMin.Y = Math.Min(this.boundMin.Y, v.Y);
                this.boundMin.Z = Math.Min(this.boundMin.Z, v.Z);

                this.boundMax.X = Math.Max(this.boundMax.X, v.X);
                this.boundMax.Y = Math.Max(this.boundMax.Y, v.Y);
                this.boundMax.Z = Math.Max(this.boundMax.Z, v.Z);
            }

            // Example: a chunk spanning (0,0,0) to (2,2,1) gets center (1,1,0.5) and radius 1.5,
            // half the box diagonal of length 3.
            Vector3 center = (min + max) * 0.5f;
            Vector3 size = max - min;
            float radius = size.Length() * 0.5f;
            this.chunks[c] = new Vector4(center.X, center.Y, center.Z, radius);
        }
    }

    private void UpdateCompareParams(int centerCount)
    {
        // Example: 1,000,000 centers give log2(250,000) ≈ 17.93, rounded to 18, so 262,145
        // buckets; 1,000 centers give 8, raised to the minimum 10, so 1,025 buckets.
        int calc = (int)Math.Round(Math.Log(centerCount / 4.0, 2));
        int cmpBits = Math.Clamp(calc, MinCompareBits, MaxCompareBits);
        this.compareBits = cmpBits;
        this.bucketCount = (1 << cmpBits) + 1;
    }

    private bool CameraMoved()
    {
        // Position and direction are compared per component against 0.001 rather than by distance,
        // as the native sorter does.
        if (!this.gsplatTransform.Equals(this.lastGSplatTransform))
        {
            return true;
        }

        Vector3 dp = this.cameraPosition - this.lastCameraPosition;
        Vector3 dd = this.cameraDirection - this.lastCameraDirection;
        return Math.Abs(dp.X) > 0.001f || Math.Abs(dp.Y) > 0.001f || Math.Abs(dp.Z) > 0.001f ||
               Math.Abs(dd.X) > 0.001f || Math.Abs(dd.Y) > 0.001f || Math.Abs(dd.Z) > 0.001f;
    }

    #endregion

    #region Update

    /// <inheritdoc/>
    public Task<bool> Update()
    {
        // SetCamera and Init set pendingChanges, so after either of them a sort runs even when the
        // pose matches the last one.
        if (!this.pendingChanges && !this.CameraMoved())
        {
            return Task.FromResult(false);
        }

        this.pendingChanges = false;
        this.lastCameraPosition = this.cameraPosition;
        this.lastCameraDirection = this.cameraDirection;
        this.lastGSplatTransform = this.gsplatTransform;

        int centerCount = this.centers.Length;
        if (this.bucketCount != (1 << this.compareBits) + 1)
        {
            this.UpdateCompareParams(centerCount);
        }

        if (this.distances.Length != centerCount)
        {
            this.distances = new int[centerCount];
        }

        if (this.countBuffer.Length != this.bucketCount)
        {
            this.countBuffer = new int[this.bucketCount];
        }
        else
        {
            Array.Clear(this.countBuffer, 0, this.countBuffer.Length);
        }

        // Bit i picks min or max per axis, covering all eight box corners; their smallest and
        // largest projections bound every center's projection. Camera position is not used, since
        // a shift along the direction leaves the order unchanged.
        double dMin = double.MaxValue;
        double dMax = double.MinValue;
        for (int i = 0; i < 8; i++)
        {
            double x = ((i & 1) == 0) ? this.boundMin.X : this.boundMax.X;
            double y = ((i & 2) == 0) ? this.boundMin.Y : this.boundMax.Y;
            double z = ((i & 4) == 0) ? this.boundMin.Z : this.boundMax.Z;
            double d = (x * this.cameraDirection.X) + (y * this.cameraDirection.Y) + (z * this.cameraDirection.Z);
            dMin = Math.Min(dMin, d);
            dMax = Math.Max(dMax, d);
        }

        double range = dMax - dMin;
        // When all projections are nearly equal, every center shares bucket 0 and the counting
        // sort below leaves them in index order.
        if (range < 1e-6f)
        {
            this.countBuffer[0] = centerCount;
            for (int i = 0; i < centerCount; i++)
            {
                this.distances[i] = 0;
            }
        }
        else
        {
            Array.Clear(this.binCount, 0, this.binCount.Length);
            for (int c = 0; c < this.chunks.Length; c++)
            {
                Vector4 ch = this.chunks[c];
                double d = (ch.X * this.cameraDirection.X) + (ch.Y * this.cameraDirection.Y) + (ch.Z * this.cameraDirection.Z);
                d -= dMin;
                double r = ch.W;
                // Bins overlapped by the chunk sphere's projected interval; max is at least min +
                // 1, so every chunk counts toward at least one bin.
                int min = Math.Clamp((int)Math.Floor((d - r) * NumBins / range), 0, NumBins - 1);
                int max = Math.Clamp((int)Math.Ceiling((d + r) * NumBins / range), min + 1, NumBins);
                for (int j = min; j < max; j++)
                {
                    this.binCount[j]++;
                }
            }

            int total = 0;
            for (int i = 0; i < NumBins; i++)
            {
                total += this.binCount[i];
            }

            // Keeps the division below from dividing by zero when no chunk was counted, as with no
            // centers.
            if (total == 0)
            {
                this.binCount[0] = 1;
                total = 1;
            }

            for (int i = 0; i < NumBins; i++)
            {
                // Shares buckets in proportion to chunk coverage. Example: 1,025 buckets, 64
                // counts in total and 8 in one bin give that bin 128 buckets. Rounding down can
                // leave a few top buckets unused.
                this.binDivider[i] = (int)((long)this.binCount[i] * this.bucketCount / total);
            }

            // A running sum of the shares gives each bin's first bucket.
            this.binBase[0] = 0;
            for (int i = 1; i < NumBins; i++)
            {
                this.binBase[i] = this.binBase[i - 1] + this.binDivider[i - 1];
            }

            double binSize = range / NumBins;
            for (int i = 0; i < centerCount; i++)
            {
                Vector3 v = this.centers[i];
                double sdist = ((v.X * this.cameraDirection.X) + (v.Y * this.cameraDirection.Y) + (v.Z * this.cameraDirection.Z)) - dMin;
                // The whole part of bin picks the depth bin and the fraction picks a bucket within
                // its share; e.g. bin 3.25 with base 300 and share 40 gives bucket 310. The clamps
                // keep centers at the range edges inside the table.
                double bin = sdist / binSize;
                int b0 = Math.Clamp((int)bin, 0, NumBins - 1);
                int idx = this.binBase[b0] + (int)(this.binDivider[b0] * (bin - b0));
                idx = Math.Clamp(idx, 0, this.bucketCount - 1);
                this.distances[i] = idx;
                this.countBuffer[idx]++;
            }
        }

        // Turns counts into end positions: afterwards countBuffer[k] is the number of centers
        // whose bucket is at most k.
        for (int i = 1; i < this.bucketCount; i++)
        {
            this.countBuffer[i] += this.countBuffer[i - 1];
        }

        // Walking centers backwards and decrementing each bucket's end position puts them in
        // ascending bucket order, with lower indices first inside a bucket; only the first
        // centerCount entries of order are written.
        for (int i = centerCount - 1; i >= 0; i--)
        {
            int dIdx = this.distances[i];
            this.order[--this.countBuffer[dIdx]] = (uint)i;
        }

        // Subscribers get the same array each time, so the next sort overwrites what they were
        // given.
        this.OrderUpdated?.Invoke(this.order);

        return Task.FromResult(true);
    }

    #endregion
}
