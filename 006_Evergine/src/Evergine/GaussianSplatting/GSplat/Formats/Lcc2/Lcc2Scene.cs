/*
 * Loads an LCC2 splat dataset from a directory. It reads meta.lcc2 as JSON after stripping
 * trailing commas, walks the node tree to choose the chunk file indices for one LOD level, and
 * loads each chunk through an SPZ or SOG scene. The splats from all chunks are appended into
 * parallel arrays, along with a spherical-harmonics buffer of 45 bytes per splat. The base class
 * then reads that data through FillTextureData, FillSHData, GetCentersData and
 * SetupSorterInternal, which repack it into GPU-oriented arrays. The centers array is pinned by a
 * single GCHandle that GetCentersData and SetupSorterInternal share and that Dispose frees; stream
 * loading is refused, so data only arrives through LoadFromDirectory.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

#pragma warning disable CS1591
namespace Evergine.GaussianSplatting.GSplat.Formats.Lcc2;

/// <summary>
/// LCC 2.0 Scene Splat data.
/// </summary>
public class Lcc2Scene : GSplatScene
{
    #region Splat data
    /// <summary>
    /// Parallel per-splat arrays share one index. After EnsureCapacity grows them they can be
    /// longer than NumSplats, and only the first NumSplats entries hold loaded data.
    /// </summary>
    Vector3[] centers;
    Quaternion[] rotations;
    Vector3[] scales;
    Vector3[] colors;
    float[] opacities;

    /// <summary>
    /// Spherical-harmonics bytes at a fixed 45 bytes per splat. The buffer stays null until some
    /// chunk reports SH bands, and from then on EnsureCapacity resizes it together with the
    /// per-splat arrays.
    /// </summary>
    byte[] shData;

    /// <summary>
    /// A single pin on the centers array, created lazily by whichever of GetCentersData or
    /// SetupSorterInternal runs first and released in Dispose.
    /// </summary>
    GCHandle centersGCHandle;
    /// <summary>
    /// Highest SceneSHBands value seen among the chunks that loaded successfully.
    /// </summary>
    uint sceneSHBands;
    #endregion

    #region Overrides

    /// <summary>
    /// Scene SH bands (max across all chunks).
    /// </summary>
    public override uint SceneSHBands => this.sceneSHBands;

    /// <summary>
    /// Checks if a directory contains an LCC2 dataset.
    /// </summary>
    /// <param name="directoryPath">The path to check.</param>
    /// <returns>True if the directory contains meta.lcc2.</returns>
    public static bool IsLcc2Directory(string directoryPath) =>
        File.Exists(Path.Combine(directoryPath, "meta.lcc2"));

    /// <summary>
    /// Loads all splats from a LCC2 dataset at the specified LOD level.
    /// </summary>
    /// <param name="directoryPath">The LCC2 dataset directory.</param>
    /// <param name="lodLevel">LOD level to load. A negative value loads level totalLevels - 1.</param>
    /// <returns>True if splats were loaded successfully.</returns>
    public bool LoadFromDirectory(string directoryPath, int lodLevel = -1)
    {
        // A missing metadata file is reported as false, while metadata that exists but is
        // malformed throws InvalidDataException.
        var metaPath = Path.Combine(directoryPath, "meta.lcc2");
        if (!File.Exists(metaPath))
        {
            return false;
        }

        var metaText = File.ReadAllText(metaPath);
        // LCC2 meta files may contain trailing commas which System.Text.Json doesn't handle.
        // Strip trailing commas before closing braces/brackets.
        metaText = StripTrailingCommas(metaText);

        JsonDocument doc;
        try
        {
            doc = JsonDocument.Parse(metaText);
        }
        catch (JsonException ex)
        {
            // Wraps parse errors so that callers see one exception type for every kind of bad
            // metadata.
            throw new InvalidDataException("Invalid LCC2 metadata.", ex);
        }
        var meta = ParseMeta(doc.RootElement);

        // If TotalLevels is absent, ParseMeta leaves it at 0, so that case is rejected here
        // together with an empty file list.
        if (meta.TotalLevels == 0 || meta.SplatFiles.Count == 0)
        {
            throw new InvalidDataException("Invalid LCC2 metadata.");
        }

        // Clamps the request to the deepest level. With TotalLevels 5, a lodLevel of -1 or 9 gives
        // 4 and a lodLevel of 2 gives 2.
        var targetLevel = lodLevel < 0
            ? meta.TotalLevels - 1
            : System.Math.Min(lodLevel, meta.TotalLevels - 1);

        // Collect unique 3dgs file indices for the target LOD level.
        // Multiple child nodes can point to the same file, so deduplicate.
        var chunkIndices = CollectChunksForLevel(meta.Tree, meta.TotalLevels, targetLevel, meta.EnvFileIndex);
        // An empty index list means no node at this depth names a non-environment file.
        if (chunkIndices.Count == 0)
        {
            throw new InvalidDataException("Invalid LCC2 metadata.");
        }

        // Initialize arrays
        this.centers = new Vector3[0];
        this.rotations = new Quaternion[0];
        this.scales = new Vector3[0];
        this.colors = new Vector3[0];
        this.opacities = new float[0];
        // totalLoaded is the write cursor for the next chunk's splats and also the final splat
        // count.
        int totalLoaded = 0;
        uint globalSHBands = 0;

        // Load each blocks chunk and concatenate
        foreach (var fileIdx in chunkIndices)
        {
            // Indices the tree names but the file list lacks are skipped silently instead of
            // failing the load.
            if (fileIdx < 0 || fileIdx >= meta.SplatFiles.Count)
            {
                continue;
            }

            var splatPath = meta.SplatFiles[fileIdx];
            // The listed path is tried first and then just its file name in the dataset root. Any
            // path that resolves outside the directory yields null and counts as missing.
            var fullPath = ResolveInsideDirectory(directoryPath, splatPath);
            if (fullPath == null || !File.Exists(fullPath))
            {
                fullPath = ResolveInsideDirectory(directoryPath, Path.GetFileName(splatPath));
                if (fullPath == null || !File.Exists(fullPath))
                {
                    continue;
                }
            }

            // The scene is declared outside the try so that the finally block disposes it on every
            // exit, including each continue.
            GSplatScene chunkScene = null;
            try
            {
                using var chunkStream = File.OpenRead(fullPath);

                // Only the exact ".spz" type selects the SPZ reader; any other value falls back to
                // SOG.
                chunkScene = meta.SplatType == ".spz"
                    ? new Spz.SpzScene()
                    : new Sog.SogScene();

                // A chunk that fails to load is skipped without advancing totalLoaded, so later
                // chunks overwrite nothing.
                if (!chunkScene.LoadData(chunkStream))
                {
                    continue;
                }

                var n = chunkScene.NumSplats;
                // Grows every array, and shData if it already exists, before any writes at offset
                // totalLoaded.
                this.EnsureCapacity(totalLoaded + n);

                var chunkSplats = chunkScene.GetSplats();
                for (int i = 0; i < chunkSplats.Length; i++)
                {
                    ref var s = ref chunkSplats[i];
                    this.centers[totalLoaded + i] = s.Position;
                    this.scales[totalLoaded + i] = s.Scale;

                    s.UnpackRotation(out var q);
                    this.rotations[totalLoaded + i] = q;

                    // Converts packed bytes to 0..1 floats, so a red byte of 128 becomes about
                    // 0.502. GetSplats later reverses this conversion.
                    this.colors[totalLoaded + i] = new Vector3(
                        s.PackedColor.R / 255.0f,
                        s.PackedColor.G / 255.0f,
                        s.PackedColor.B / 255.0f);
                    this.opacities[totalLoaded + i] = s.PackedColor.A / 255.0f;
                }

                // Copy SH data
                if (chunkScene.SceneSHBands > 0)
                {
                    // Sizes SH to the current array capacity rather than to totalLoaded + n, so
                    // shData stays in step with later EnsureCapacity growth. Splats loaded before
                    // the first SH chunk keep zero bytes.
                    this.EnsureSHCapacity(this.centers.Length);

                    var chunkSH = chunkScene.GetSHData();
                    if (!chunkSH.IsEmpty)
                    {
                        // Each splat occupies a fixed stride in the chunk; copy up to 45 bytes per splat
                        // into the global buffer.
                        int chunkShStride = chunkSH.Length / chunkScene.NumSplats;
                        for (int i = 0; i < chunkScene.NumSplats; i++)
                        {
                            int srcIdx = i * chunkShStride;
                            int dstIdx = (totalLoaded + i) * 45;
                            int copyLen = System.Math.Min(chunkShStride, 45);
                            chunkSH.Slice(srcIdx, copyLen).CopyTo(this.shData.AsSpan(dstIdx));
                        }
                    }

                    // The scene reports the largest band count of any chunk, even if other chunks
                    // have fewer.
                    globalSHBands = System.Math.Max(globalSHBands, chunkScene.SceneSHBands);
                }

                // The cursor advances only after a chunk's splats and SH data have been fully
                // copied.
                totalLoaded += n;
            }
            finally
            {
                chunkScene?.Dispose();
            }
        }

        // If no chunk loaded, the method returns false and NumSplats is not set, although the
        // arrays were already replaced with empty ones.
        if (totalLoaded == 0)
        {
            return false;
        }

        // These values are published only at the end, so a failed load leaves the previous
        // NumSplats and band count as they were.
        this.sceneSHBands = globalSHBands;

        this.NumSplats = totalLoaded;
        return true;
    }

    /// <summary>
    /// Combines a dataset-relative path with the dataset directory and returns the full path,
    /// or null if the result lies outside that directory.
    /// </summary>
    static string ResolveInsideDirectory(string directoryPath, string relativePath)
    {
        // An empty directory path means the current working directory, so both paths are compared
        // as absolute paths.
        var baseDir = Path.GetFullPath(string.IsNullOrEmpty(directoryPath) ? "." : directoryPath);
        var fullPath = Path.GetFullPath(Path.Combine(baseDir, relativePath));
        // The result is treated as escaping the base when the relative form is "..", starts with
        // ".." and a separator, or is rooted (for example on another drive). With base
        // /data/scene, "../x.sog" resolves to rel "../x.sog", which gives null.
        var rel = Path.GetRelativePath(baseDir, fullPath);
        if (rel == ".."
            || rel.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            || rel.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal)
            || Path.IsPathRooted(rel))
        {
            return null;
        }

        // The returned path is absolute and normalized; whether the file exists is checked by the
        // caller.
        return fullPath;
    }

    public override bool LoadData(Stream stream)
    {
        // Always throws, because a single stream cannot hold the metadata and its separate chunk
        // files.
        throw new System.NotSupportedException("LCC2 format requires directory-based loading. Use LoadFromDirectory instead.");
    }

    /// <summary>
    /// Grows all per-splat arrays to at least requiredSplats. The first growth is exact; later
    /// growth is at least 1.5 times the old size, so with 1000 slots, a request for 1200 gives
    /// 1500. Resizing keeps the existing contents.
    /// </summary>
    void EnsureCapacity(int requiredSplats)
    {
        if (this.centers.Length >= requiredSplats)
        {
            return;
        }

        int capacity = this.centers.Length == 0
            ? requiredSplats
            : System.Math.Max(requiredSplats, this.centers.Length + (this.centers.Length / 2));

        System.Array.Resize(ref this.centers, capacity);
        System.Array.Resize(ref this.rotations, capacity);
        System.Array.Resize(ref this.scales, capacity);
        System.Array.Resize(ref this.colors, capacity);
        System.Array.Resize(ref this.opacities, capacity);
        // shData follows the array capacity only once it exists; checked makes an oversized
        // capacity throw OverflowException instead of wrapping.
        if (this.shData != null)
        {
            System.Array.Resize(ref this.shData, checked(capacity * 45));
        }
    }

    /// <summary>
    /// Allocates or grows the SH buffer to splatCapacity × 45 bytes. It never shrinks the buffer,
    /// and growth keeps the bytes already copied.
    /// </summary>
    void EnsureSHCapacity(int splatCapacity)
    {
        // 45 bytes per splat: 15 coefficients for each of the 3 color channels.
        int requiredBytes = checked(splatCapacity * 45);
        if (this.shData == null)
        {
            this.shData = new byte[requiredBytes];
        }
        else if (this.shData.Length < requiredBytes)
        {
            System.Array.Resize(ref this.shData, requiredBytes);
        }
    }

    /// <summary>
    /// Writes one entry per splat into each target array and returns the bounding box of all
    /// centers. The arrays must hold at least NumSplats elements.
    /// </summary>
    protected override void FillTextureData(GSplatHelpers.ColorHalf[] colorData,
                                      GSplatHelpers.TransformA[] transformAData,
                                      GSplatHelpers.TransformB[] transformBData,
                                      out BoundingBox aabb)
    {
        // The bounds start inverted, so any center replaces them. With NumSplats 0 the returned
        // box stays inverted.
        Vector3 minBounds = new Vector3(float.MaxValue);
        Vector3 maxBounds = new Vector3(float.MinValue);
        for (int i = 0; i < this.NumSplats; i++)
        {
            ref GSplatHelpers.ColorHalf mainColor = ref colorData[i];
            ref GSplatHelpers.TransformA mainA = ref transformAData[i];
            ref GSplatHelpers.TransformB mainB = ref transformBData[i];

            ref var col = ref this.colors[i];
            mainColor.R = GSplatHelpers.FloatToHalf(col.X);
            mainColor.G = GSplatHelpers.FloatToHalf(col.Y);
            mainColor.B = GSplatHelpers.FloatToHalf(col.Z);
            // Opacity goes into the alpha half, next to the RGB values in the 0..1 range.
            mainColor.A = GSplatHelpers.FloatToHalf(opacities[i]);

            mainA.P = this.centers[i];

            Vector3.Min(ref minBounds, ref mainA.P, out minBounds);
            Vector3.Max(ref maxBounds, ref mainA.P, out maxBounds);

            Quaternion q = this.rotations[i];
            Vector3 s = this.scales[i];

            q.Normalize();

            // q and -q describe the same rotation. Forcing W to be non-negative lets the stored X,
            // Y and Z determine W as sqrt(1 - X² - Y² - Z²), which is why W is never written.
            if (q.W < 0)
            {
                q *= -1;
            }

            // Rotation X and Y go into TransformA, and Z goes into the spare W slot of TransformB
            // next to the scale.
            mainA.A = GSplatHelpers.FloatToHalf(q.X);
            mainA.B = GSplatHelpers.FloatToHalf(q.Y);

            mainB.X = GSplatHelpers.FloatToHalf(s.X);
            mainB.Y = GSplatHelpers.FloatToHalf(s.Y);
            mainB.Z = GSplatHelpers.FloatToHalf(s.Z);
            mainB.W = GSplatHelpers.FloatToHalf(q.Z);
        }
        aabb = new BoundingBox(minBounds, maxBounds);
    }

    /// <summary>
    /// Packs each splat's 45 SH bytes into four UInt4 arrays. Each uint holds one coefficient for
    /// three channels: bits 0-7 hold channel 0, bits 8-15 channel 1 and bits 16-23 channel 2.
    /// </summary>
    protected override void FillSHData(UInt4[] sh12to15Data,
                                       UInt4[] sh8to11Data,
                                       UInt4[] sh4to7Data,
                                       UInt4[] sh1to3Data)
    {
        // Without SH data the target arrays are left untouched.
        if (this.shData == null)
        {
            return;
        }

        // Per splat, 45 bytes: 15 coefficients per channel. Each packed value combines the
        // same coefficient of the three channels (offsets +0, +15, +30).
        for (int i = 0; i < this.NumSplats; i++)
        {
            // Coefficient k of the three channels sits at off + k, off + 15 + k and off + 30 + k.
            int off = i * 45;

            ref var sh1t3 = ref sh1to3Data[i];
            // Coefficients 0-2 fill Y, Z and W of the first array, and its X component is not
            // written here.
            sh1t3.Y = (uint)shData[off] | ((uint)shData[off + 15] << 8) | ((uint)shData[off + 30] << 16);
            sh1t3.Z = (uint)shData[off + 1] | ((uint)shData[off + 16] << 8) | ((uint)shData[off + 31] << 16);
            sh1t3.W = (uint)shData[off + 2] | ((uint)shData[off + 17] << 8) | ((uint)shData[off + 32] << 16);

            // The higher-order arrays may be null, and each one is filled only when it is present.
            if (sh4to7Data != null)
            {
                ref var sh4t7 = ref sh4to7Data[i];
                sh4t7.X = (uint)shData[off + 3] | ((uint)shData[off + 18] << 8) | ((uint)shData[off + 33] << 16);
                sh4t7.Y = (uint)shData[off + 4] | ((uint)shData[off + 19] << 8) | ((uint)shData[off + 34] << 16);
                sh4t7.Z = (uint)shData[off + 5] | ((uint)shData[off + 20] << 8) | ((uint)shData[off + 35] << 16);
                sh4t7.W = (uint)shData[off + 6] | ((uint)shData[off + 21] << 8) | ((uint)shData[off + 36] << 16);
            }

            if (sh8to11Data != null)
            {
                ref var sh8t11 = ref sh8to11Data[i];
                sh8t11.X = (uint)shData[off + 7] | ((uint)shData[off + 22] << 8) | ((uint)shData[off + 37] << 16);
                sh8t11.Y = (uint)shData[off + 8] | ((uint)shData[off + 23] << 8) | ((uint)shData[off + 38] << 16);
                sh8t11.Z = (uint)shData[off + 9] | ((uint)shData[off + 24] << 8) | ((uint)shData[off + 39] << 16);
                sh8t11.W = (uint)shData[off + 10] | ((uint)shData[off + 25] << 8) | ((uint)shData[off + 40] << 16);
            }

            if (sh12to15Data != null)
            {
                ref var sh12t15 = ref sh12to15Data[i];
                sh12t15.X = (uint)shData[off + 11] | ((uint)shData[off + 26] << 8) | ((uint)shData[off + 41] << 16);
                sh12t15.Y = (uint)shData[off + 12] | ((uint)shData[off + 27] << 8) | ((uint)shData[off + 42] << 16);
                sh12t15.Z = (uint)shData[off + 13] | ((uint)shData[off + 28] << 8) | ((uint)shData[off + 43] << 16);
                sh12t15.W = (uint)shData[off + 14] | ((uint)shData[off + 29] << 8) | ((uint)shData[off + 44] << 16);
            }
        }
    }

    /// <summary>
    /// Exposes the pinned centers array directly rather than a copy. The reported size covers only
    /// NumSplats entries, even when the array has spare capacity.
    /// </summary>
    public override bool GetCentersData(out nint centersDataPtr,
                                        out uint centersDataSize,
                                        out LayoutDescription layoutDescription)
    {
        if (!this.centersGCHandle.IsAllocated)
        {
            // Pinning keeps the garbage collector from moving the array, so the pointer stays
            // valid until Dispose frees the handle.
            this.centersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
        }

        centersDataPtr = this.centersGCHandle.AddrOfPinnedObject();
        centersDataSize = (uint)(this.NumSplats * Marshal.SizeOf<Vector3>());
        layoutDescription = CentersLayout;

        return true;
    }

    protected override void SetupSorterInternal()
    {
        // The handle is shared with GetCentersData and freed in Dispose.
        if (!this.centersGCHandle.IsAllocated)
        {
            this.centersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
        }

        // Passes the sorter the pinned centers, the byte stride of one center, the splat count and
        // the texel count of the splat texture.
        this.splatSorter.Init(
          this.centersGCHandle.AddrOfPinnedObject(),
          (uint)Marshal.SizeOf<Vector3>(),
          (uint)this.NumSplats,
          (uint)(this.TextureSize.Width * this.TextureSize.Height));
    }

    /// <summary>
    /// Builds a new Splat array on every call from the float data. Colors are rounded and clamped
    /// back to bytes, so 0.502 becomes 128 and 1.2 becomes 255.
    /// </summary>
    public override Span<Splat.Splat> GetSplats()
    {
        if (!IsValid)
        {
            // Returns an empty span when IsValid is false.
            return Span<Splat.Splat>.Empty;
        }

        var splats = new Splat.Splat[this.NumSplats];

        for (int i = 0; i < this.NumSplats; i++)
        {
            ref var s = ref splats[i];
            s.Position = this.centers[i];
            s.Scale = this.scales[i];

            Quaternion q = this.rotations[i];
            s.PackRotation(ref q);

            Vector3 c = this.colors[i];
            byte r = (byte)System.Math.Clamp((int)System.MathF.Round(c.X * 255.0f), 0, 255);
            byte g = (byte)System.Math.Clamp((int)System.MathF.Round(c.Y * 255.0f), 0, 255);
            byte b = (byte)System.Math.Clamp((int)System.MathF.Round(c.Z * 255.0f), 0, 255);
            byte a = (byte)System.Math.Clamp((int)System.MathF.Round(this.opacities[i] * 255.0f), 0, 255);

            s.PackedColor = new Evergine.Common.Graphics.Color(r, g, b, a);
        }

        return splats;
    }

    /// <summary>
    /// Returns a span over the whole SH buffer, not a copy. Its length follows the array capacity,
    /// which can exceed NumSplats × 45.
    /// </summary>
    public override Span<byte> GetSHData()
    {
        if (!IsValid || this.shData == null)
        {
            return Span<byte>.Empty;
        }

        return this.shData;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // The pin is freed before the arrays are dropped; otherwise the pinned centers array could
        // never be collected.
        if (centersGCHandle.IsAllocated)
        {
            centersGCHandle.Free();
        }

        this.centers = null;
        this.rotations = null;
        this.scales = null;
        this.colors = null;
        this.opacities = null;
        this.shData = null;
    }
    #endregion

    #region JSON parsing

    /// <summary>
    /// Strips trailing commas before closing braces/brackets.
    /// </summary>
    static string StripTrailingCommas(string text)
    {
        var sb = new System.Text.StringBuilder(text.Length);
        bool inString = false;
        bool escaped = false;

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];

            if (inString)
            {
                // Tracking escapes stops a \" inside a string from ending it, so commas and
                // brackets in string values are copied unchanged.
                if (escaped)
                {
                    escaped = false;
                }
                else if (c == '\\')
                {
                    escaped = true;
                }
                else if (c == '"')
                {
                    inString = false;
                }

                sb.Append(c);
                continue;
            }

            if (c == '"')
            {
                inString = true;
                sb.Append(c);
                continue;
            }

            // Check for trailing comma: skip if next non-whitespace char is } or ]
            if (c == ',')
            {
                // Looks ahead past whitespace only. A comma followed by a value is kept, and a
                // comma at the end of the text is kept too.
                int j = i + 1;
                while (j < text.Length && char.IsWhiteSpace(text[j]))
                {
                    j++;
                }
                if (j < text.Length && (text[j] == '}' || text[j] == ']'))
                {
                    continue; // Strip this trailing comma
                }
            }

            sb.Append(c);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Reads metadata in either key style, camelCase or snake_case, preferring the camelCase key
    /// when both are present. Keys that are missing keep the defaults of Lcc2Meta.
    /// </summary>
    static Lcc2Meta ParseMeta(JsonElement root)
    {
        var meta = new Lcc2Meta();

        // Support both "totalLevels" and "lod_level" keys
        if (root.TryGetProperty("totalLevels", out var tl))
        {
            meta.TotalLevels = tl.GetInt32();
        }
        else if (root.TryGetProperty("lod_level", out var ll2))
        {
            meta.TotalLevels = ll2.GetInt32();
        }

        // Support both "totalSplats" and "total_splats" keys
        if (root.TryGetProperty("totalSplats", out var ts))
        {
            meta.TotalSplats = ts.GetInt32();
        }
        else if (root.TryGetProperty("total_splats", out var ts2))
        {
            meta.TotalSplats = ts2.GetInt32();
        }

        if (root.TryGetProperty("splatType", out var st))
        {
            // A JSON null splatType falls back to ".sog".
            meta.SplatType = st.GetString() ?? ".sog";
        }

        if (root.TryGetProperty("root", out var rootEl))
        {
            // Support both "splatFiles" and "files" arrays
            if (rootEl.TryGetProperty("splatFiles", out var splatFiles))
            {
                foreach (var file in splatFiles.EnumerateArray())
                {
                    meta.SplatFiles.Add(file.GetString());
                }
            }
            else if (rootEl.TryGetProperty("files", out var files))
            {
                // Filenames may start with "/" and lack the ".sog" extension.
                foreach (var file in files.EnumerateArray())
                {
                    var fileName = file.GetString();
                    if (fileName.StartsWith("/"))
                    {
                        fileName = fileName.Substring(1);
                    }

                    if (!fileName.EndsWith(".sog"))
                    {
                        fileName += ".sog";
                    }

                    meta.SplatFiles.Add(fileName);
                }
            }

            // Parse root.data.env.name to identify the environment 3dgs file index
            // (excluded from per-LOD chunk collection).
            if (rootEl.TryGetProperty("data", out var data))
            {
                if (data.TryGetProperty("env", out var env))
                {
                    if (env.TryGetProperty("name", out var envName))
                    {
                        // The environment name is read as an integer file index. With the default
                        // of -1, no non-negative index is excluded.
                        meta.EnvFileIndex = envName.GetInt32();
                    }
                }
            }

            // Store the full tree for LOD traversal
            meta.Tree = rootEl;
        }

        return meta;
    }

    /// <summary>
    /// Collects unique 3dgs file indices for nodes at a given LOD level.
    /// A node at depth d (the root's children are at depth 1) belongs to level totalLevels - d.
    /// Multiple child nodes can point to the same file, so deduplicate.
    /// </summary>
    static List<int> CollectChunksForLevel(JsonElement tree, int totalLevels, int targetLevel, int envFileIndex)
    {
        var result = new List<int>();
        var seen = new HashSet<int>();
        // The root's children start at depth 1, so each node lies at level totalLevels - depth.
        // With totalLevels 3, target level 2 selects the root's children and target level 0
        // selects depth 3.
        TraverseForLevel(tree, 1, totalLevels, targetLevel, envFileIndex, result, seen);
        return result;
    }

    /// <summary>
    /// Walks the tree depth-first in child order, adding file indices from the children that sit at
    /// the target level. Result order follows the first occurrence of each index.
    /// </summary>
    static void TraverseForLevel(JsonElement node, int depth, int totalLevels, int targetLevel, int envFileIndex, List<int> result, HashSet<int> seen)
    {
        foreach (var child in GetChildren(node))
        {
            if (totalLevels - depth == targetLevel)
            {
                if (child.TryGetProperty("data", out var childData))
                {
                    if (childData.TryGetProperty("3dgs", out var gs))
                    {
                        if (gs.TryGetProperty("name", out var name))
                        {
                            var fileIdx = name.GetInt32();

                            // Skip the environment 3DGS file
                            if (fileIdx != envFileIndex && seen.Add(fileIdx))
                            {
                                result.Add(fileIdx);
                            }
                        }
                    }
                }
            }

            // Always recurse into children
            TraverseForLevel(child, depth + 1, totalLevels, targetLevel, envFileIndex, result, seen);
        }
    }

    /// <summary>
    /// A "child" property may be an array or an object whose property values are the child nodes.
    /// Any other value, or a missing property, makes the node a leaf.
    /// </summary>
    static List<JsonElement> GetChildren(JsonElement node)
    {
        var children = new List<JsonElement>();
        if (node.TryGetProperty("child", out var child))
        {
            if (child.ValueKind == JsonValueKind.Array)
            {
                foreach (var c in child.EnumerateArray())
                {
                    children.Add(c);
                }
            }
            else if (child.ValueKind == JsonValueKind.Object)
            {
                foreach (var prop in child.EnumerateObject())
                {
                    children.Add(prop.Value);
                }
            }
        }
        return children;
    }
    #endregion
    #region Helpers classes
    /// <summary>
    /// The centers are described as one Float3 position per vertex, matching the pointer
    /// GetCentersData returns.
    /// </summary>
    static readonly LayoutDescription CentersLayout = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
        .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position));

    /// <summary>
    /// Holds the parsed metadata. Its defaults, SOG type, environment index -1 and zero levels,
    /// apply whenever the JSON lacks a key.
    /// </summary>
    private class Lcc2Meta
    {
        public int TotalSplats { get; set; }
        public int TotalLevels { get; set; }
        public JsonElement Tree { get; set; }
        public List<string> SplatFiles { get; set; } = new();
        public string SplatType { get; set; } = ".sog";
        public int EnvFileIndex { get; set; } = -1;
    }
    #endregion

}
#pragma warning restore CS1591
