/*
 * Loads a Gaussian-splat scene from a directory that holds JSON metadata (meta.lcc), a per-unit
 * index (index.bin), fixed 32-byte splat records (data.bin) and optional 64-byte
 * spherical-harmonic records (shcoef.bin). LoadFromDirectory reads the quantisation ranges and the
 * SH flag from the metadata and picks one level of detail. It then sums each unit's point count
 * for that level, seeks to every unit's block and decodes its splats into parallel per-splat
 * arrays. The overrides FillTextureData, FillSHData, GetCentersData and SetupSorterInternal expose
 * those arrays, and the last two share one pinned handle on the centers array that Dispose frees.
 */
using Evergine.Common.Graphics;
using Evergine.GaussianSplatting.GSplat.Formats.Splat;
using Evergine.Mathematics;
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace Evergine.GaussianSplatting.GSplat.Formats.Lcc
{
    public class LccScene : GSplatScene
    {
        /// <summary>
        /// Per-channel dequantisation ranges read from the metadata "attributes" entries. A range
        /// that is absent stays at its default of zero.
        /// </summary>
        private struct CompressInfo
        {
            public Vector3 ScaleMin, ScaleMax;
            public Vector3 SHMin, SHMax;
        }

        private const float SH_C0 = 0.2820948f;
        private const float Sqrt2 = 1.414213538169861f;
        private const float Sqrt2Inv = 0.70710676908493042f;
        /// <summary>
        /// Size of one data.bin record. The SH record is twice this size, so a unit's SH offset is
        /// its data offset doubled.
        /// </summary>
        private const int BytesPerSplat = 32;
        private const int SHBytesPerSplat = BytesPerSplat * 2;
        /// <summary>
        /// Largest splat count that automatic LOD selection accepts when running in a browser.
        /// </summary>
        private const int BrowserSplatBudget = 1_500_000;

        /// <summary>
        /// One Float3 position per vertex, matching the layout of the pinned Vector3 centers array
        /// handed out by GetCentersData.
        /// </summary>
        private static readonly LayoutDescription CentersLayout = new LayoutDescription(VertexStepFunction.PerVertexData, 0)
            .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, 0));

        /// <summary>
        /// Parallel arrays indexed by splat. They are sized from the index totals, but only the
        /// first NumSplats entries are filled, because splats with NaN positions are dropped
        /// without leaving gaps.
        /// </summary>
        private Vector3[] centers;
        private Quaternion[] rotations;
        private Vector3[] scales;
        private Vector3[] colors;
        private float[] opacities;
        /// <summary>
        /// Planar layout of 45 bytes per splat: 15 red coefficients, then 15 green, then 15 blue,
        /// each stored as a requantised byte.
        /// </summary>
        private byte[] shData; // Only allocated if <hasSH>

        private GCHandle centersGCHandle;
        private bool hasSH;

        public override uint SceneSHBands
        {
            get
            {
                // hasSH comes from the metadata alone, so this can report bands even when
                // shcoef.bin was absent and shData stayed null.
                if (!hasSH)
                {
                    return 0;
                }

                return 2;
            }
        }

        public static bool IsLccDirectory(string directoryPath)
        {
            return File.Exists(Path.Combine(directoryPath, "meta.lcc"));
        }

        /// <summary>
        /// Returns false only when meta.lcc is missing. Bad JSON, a missing index or data file, and
        /// inconsistent counts throw instead. A negative lodLevel asks ResolveTargetLod to choose a
        /// level automatically.
        /// </summary>
        public bool LoadFromDirectory(string directoryPath, int lodLevel = -1)
        {
            var metaFile = Path.Combine(directoryPath, "meta.lcc");
            if (!File.Exists(metaFile))
            {
                return false;
            }

            // Load metadata
            var jsonContent = File.ReadAllText(metaFile);
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(jsonContent);
            }
            catch (JsonException jsonEx)
            {
                throw new InvalidDataException("Invalid LCC metadata.", jsonEx);
            }

            var root = doc.RootElement;

            // Parse compress info
            var compressInfo = ParseCompressInfo(root);

            // Determine if file has SH
            hasSH = DetermineSH(root);

            // Parse splats array to count total
            var splatsArray = root.GetProperty("splats");
            // The "splats" array holds one total point count per LOD level. Its length also fixes
            // how many LOD entries each unit record in index.bin contains.
            int totalLevels = splatsArray.GetArrayLength();

            // Determine which LOD level to load
            int targetLod = ResolveTargetLod(splatsArray, lodLevel);
            var levelElement = splatsArray[targetLod];
            // This metadata count is provisional. It is replaced below by the sum over units from
            // index.bin.
            int totalSplats = levelElement.GetInt32();

            // Load index.bin
            var indexPath = Path.Combine(directoryPath, "index.bin");
            if (!File.Exists(indexPath))
            {
                throw new FileNotFoundException("Missing required LCC file.", indexPath);
            }

            // Parse index and sum appropriate LOD counts
            var indexBytes = File.ReadAllBytes(indexPath);
            var unitInfos = ParseIndexBin(indexBytes, totalLevels);

            int totalFilteredSplats = 0;
            foreach (var unit in unitInfos)
            {
                // A unit with fewer LOD entries than targetLod + 1 contributes nothing at this
                // level.
                if (targetLod < unit.Lods.Count)
                {
                    int points = unit.Lods[targetLod].Points;
                    // Rejects negative counts, and any count whose addition would overflow int.
                    // For example, with totalFilteredSplats = 2,000,000,000 a unit of 200,000,000
                    // points exceeds int.MaxValue - 2,000,000,000 and throws.
                    if (points < 0 || points > int.MaxValue - totalFilteredSplats)
                    {
                        throw new InvalidDataException("Invalid LCC index.");
                    }

                    totalFilteredSplats += points;
                }
            }
            totalSplats = totalFilteredSplats;

            // Load data.bin
            var dataPath = Path.Combine(directoryPath, "data.bin");
            if (!File.Exists(dataPath))
            {
                throw new FileNotFoundException("Missing required LCC file.", dataPath);
            }

            // Coarse check that data.bin is at least large enough for every selected record; each
            // unit's offset is still trusted individually when it is read. For example, 1,000
            // splats need 32,000 bytes.
            if ((long)totalSplats * BytesPerSplat > new FileInfo(dataPath).Length)
            {
                throw new InvalidDataException("Invalid LCC index.");
            }

            var shcoefPath = Path.Combine(directoryPath, "shcoef.bin");
            // The SH stream is opened only when the metadata claims SH and the file exists.
            // Otherwise shData stays null and no SH is decoded.
            bool hasSHFile = hasSH && File.Exists(shcoefPath);

            // Pre-allocate arrays
            centers = new Vector3[totalSplats];
            rotations = new Quaternion[totalSplats];
            scales = new Vector3[totalSplats];
            colors = new Vector3[totalSplats];
            opacities = new float[totalSplats];
            if (hasSHFile)
            {
                // A checked multiply, so an oversized count throws OverflowException instead of
                // allocating a wrapped size.
                shData = new byte[checked(totalSplats * 45)];
            }

            // Running write position across units. Each unit's splats land right after the
            // previous unit's accepted splats.
            int outputOffset = 0;

            using (var dataStream = File.OpenRead(dataPath))
            using (var shStream = hasSHFile ? File.OpenRead(shcoefPath) : null)
            {
                foreach (var unit in unitInfos)
                {
                    // Filter to only the selected LOD level
                    if (targetLod >= unit.Lods.Count)
                    {
                        continue; // skip units that don't have this LOD
                    }

                    var lod = unit.Lods[targetLod];
                    // A zero-point unit is skipped before any seek or buffer rental.
                    if (lod.Points == 0)
                    {
                        continue;
                    }

                    var processedCount = ProcessUnit(
                        dataStream,
                        shStream,
                        lod.Offset,
                        lod.Points,
                        outputOffset,
                        compressInfo);

                    outputOffset += processedCount;
                }
            }

            // May be smaller than the array lengths when ProcessSplat rejected splats.
            NumSplats = outputOffset;

            return true;
        }

        public override bool LoadData(Stream stream)
        {
            throw new NotSupportedException("LCC format requires directory-based loading. Use LoadFromDirectory instead.");
        }

        /// <summary>
        /// An explicit level is clamped to the last one, so requesting 9 from 3 levels gives 2.
        /// With no request, native platforms take level 0. In a browser the first level whose count
        /// fits the budget wins: counts [4,000,000, 1,200,000, 300,000] select level 1. If none
        /// fits, the last, smallest level is used.
        /// </summary>
        private static int ResolveTargetLod(JsonElement splatsArray, int requestedLod)
        {
            int totalLevels = splatsArray.GetArrayLength();

            if (requestedLod >= 0)
            {
                return Math.Min(requestedLod, totalLevels - 1);
            }

            // Native: auto-select LOD 0.
            if (!OperatingSystem.IsBrowser())
            {
                return 0;
            }

            // Browser: find highest-quality LOD within budget.
            for (int i = 0; i < totalLevels; i++)
            {
                if (splatsArray[i].GetInt32() <= BrowserSplatBudget)
                {
                    return i;
                }
            }

            // All levels exceed budget: use coarsest available.
            return totalLevels - 1;
        }

        /// <summary>
        /// Reads one unit's raw bytes into pooled buffers and hands them to the array overload. The
        /// SH stream is positioned at dataOffset × 2 because each SH record is 64 bytes against 32
        /// bytes in data.bin. ReadExactly throws EndOfStreamException if a file ends before the
        /// unit does.
        /// </summary>
        private int ProcessUnit(
            Stream dataStream,
            Stream shStream,
            long dataOffset,
            int unitSplats,
            int offset,
            CompressInfo compressInfo)
        {
            dataStream.Seek(dataOffset, SeekOrigin.Begin);
            if (shStream is not null)
            {
                shStream.Seek(dataOffset * 2, SeekOrigin.Begin);
            }

            int dataSize16 = checked(unitSplats * BytesPerSplat);
            int shSize16 = shStream is not null ? checked(unitSplats * SHBytesPerSplat) : 0;

            // Rented arrays can be longer than requested, so only the first dataSize16 or shSize16
            // bytes are read and used.
            byte[] dataBuffer = ArrayPool<byte>.Shared.Rent(dataSize16);
            byte[] shBuffer = shStream is not null ? ArrayPool<byte>.Shared.Rent(shSize16) : null;
            try
            {
                dataStream.ReadExactly(dataBuffer.AsSpan(0, dataSize16));
                if (shStream is not null)
                {
                    shStream.ReadExactly(shBuffer.AsSpan(0, shSize16));
                }

                return ProcessUnit(dataBuffer, shBuffer, unitSplats, offset, compressInfo);
            }
            finally
            {
                // Returned in finally so that a short read or a decode exception does not leak
                // pooled arrays.
                ArrayPool<byte>.Shared.Return(dataBuffer);
                if (shBuffer is not null)
                {
                    ArrayPool<byte>.Shared.Return(shBuffer);
                }
            }
        }

        /// <summary>
        /// Walks the unit's records in 32-byte steps, with SH in 64-byte steps. The write index is
        /// offset + processedCount, so a rejected splat does not advance it and the output stays
        /// compacted. The return value is the number of splats actually stored.
        /// </summary>
        private int ProcessUnit(
            byte[] data,
            byte[] shRawData,
            int unitSplats,
            int offset,
            CompressInfo compressInfo)
        {
            int processedCount = 0;
            for (int i = 0; i < unitSplats; ++i)
            {
                int dataIndex = i * BytesPerSplat;
                int shIndex = i * SHBytesPerSplat;

                ReadOnlySpan<byte> rawSHData = shRawData is not null ?
                                               shRawData.AsSpan(shIndex, SHBytesPerSplat) :
                                               ReadOnlySpan<byte>.Empty;

                processedCount += ProcessSplat(
                    data.AsSpan(dataIndex, BytesPerSplat),
                    rawSHData,
                    offset + processedCount,
                    compressInfo);
            }
            return processedCount;
        }

        /// <summary>
        /// Decodes one 32-byte record: bytes 0–11 hold three floats for position, 12–14 hold RGB,
        /// 15 holds opacity, 16–21 hold three 16-bit scales and 22–25 hold the packed rotation. It
        /// returns 1 when stored and 0 when the position has a NaN, in which case nothing is
        /// written.
        /// </summary>
        private int ProcessSplat(
            ReadOnlySpan<byte> data,
            ReadOnlySpan<byte> shRawData,
            int targetIndex,
            CompressInfo compressInfo)
        {
            // BitConverter.ToSingle reads in the machine's byte order, while the other fields use
            // explicit little-endian reads.
            float px = BitConverter.ToSingle(data);
            float py = BitConverter.ToSingle(data.Slice(4));
            float pz = BitConverter.ToSingle(data.Slice(8));

            if (float.IsNaN(px) || float.IsNaN(py) || float.IsNaN(pz))
            {
                return 0;
            }

            int index = targetIndex;

            centers[index] = ConvertPosition(new Vector3(px, py, pz));

            // Color: RGB is 8-bit direct colour
            float cr = data[12] / 255f;
            float cg = data[13] / 255f;
            float cb = data[14] / 255f;
            colors[index] = new Vector3(cr, cg, cb);

            // Opacity: clamp into the open range (0, 1).
            float opacity = data[15] / 255f;
            // Byte 0 becomes 1e-6 and byte 255 becomes 0.999999, so the opacity is never exactly 0
            // or 1.
            opacity = MathF.Max(MathF.Min(opacity, 0.999999f), 1e-6f);
            opacities[index] = opacity;

            // Dequantise scale using min/max range from metadata
            ushort sx = BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(16));
            ushort sy = BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(18));
            ushort sz = BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(20));
            // A raw value of 0 gives ScaleMin and 65535 gives ScaleMax. For example, with a min of
            // -2 and a max of 2, a raw value of 32768 gives about 0.
            float scalex = Mix(compressInfo.ScaleMin.X, compressInfo.ScaleMax.X, sx / 65535.0f);
            float scaley = Mix(compressInfo.ScaleMin.Y, compressInfo.ScaleMax.Y, sy / 65535.0f);
            float scalez = Mix(compressInfo.ScaleMin.Z, compressInfo.ScaleMax.Z, sz / 65535.0f);
            scales[index] = new Vector3(scalex, scaley, scalez);

            // Decode 30-bit packed quaternion: largest-three encoded in 3×10-bit + 2-bit mode
            ushort w0 = BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(22));
            ushort w1 = BinaryPrimitives.ReadUInt16LittleEndian(data.Slice(24));
            // Two little-endian 16-bit words are joined into one 32-bit value, low word first.
            uint packed30 = w0 | ((uint)w1 << 16);
            rotations[index] = ConvertRotation(DecodeRotation(packed30));

            // Dequantise SH: shRawData contains 60 bytes of SH coefficients + 4 bytes padding.
            if (!shRawData.IsEmpty && shData is not null)
            {
                // Both conditions are needed: a non-empty span means the stream was opened, and a
                // non-null shData means room was allocated.
                int shStart = index * 45; // 15 coefficients × 3 channels

                for (int i = 0; i < 15; i++)
                {
                    // Each coefficient is packed into 32 bits as 11 bits of red (bits 0–10), 10
                    // bits of green (bits 11–20) and 11 bits of blue (bits 21–31). Green is
                    // therefore divided by 1023 rather than 2047.
                    uint packedCoeff = BinaryPrimitives.ReadUInt32LittleEndian(shRawData.Slice(i * 4));

                    float sr = Mix(compressInfo.SHMin.X, compressInfo.SHMax.X,
                        (packedCoeff & 0x7FF) / 2047.0f);
                    float sg = Mix(compressInfo.SHMin.Y, compressInfo.SHMax.Y,
                        ((packedCoeff >> 11) & 0x3FF) / 1023.0f);
                    float sb = Mix(compressInfo.SHMin.Z, compressInfo.SHMax.Z,
                        ((packedCoeff >> 21) & 0x7FF) / 2047.0f);

                    // The planar layout puts channel c of coefficient i at c × 15 + i, which is
                    // the layout FillSHData reads back.
                    shData[shStart + i] = QuantizeSH(sr);
                    shData[shStart + 15 + i] = QuantizeSH(sg);
                    shData[shStart + 30 + i] = QuantizeSH(sb);
                }
            }

            return 1;
        }

        /// <summary>
        /// Writes half-precision colour and opacity, the centre, three rotation components and the
        /// scale for each splat, and grows the bounding box from the centres.
        /// </summary>
        protected override unsafe void FillTextureData(
            GSplatHelpers.ColorHalf[] colorData,
            GSplatHelpers.TransformA[] transformAData,
            GSplatHelpers.TransformB[] transformBData,
            out BoundingBox aabb)
        {
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);

            for (int i = 0; i < NumSplats; ++i)
            {
                ref GSplatHelpers.ColorHalf colorTarget = ref colorData[i];
                ref GSplatHelpers.TransformA transformATarget = ref transformAData[i];
                ref GSplatHelpers.TransformB transformBTarget = ref transformBData[i];

                // Write color data
                ref readonly Vector3 splatColor = ref colors[i];

                colorTarget.R = GSplatHelpers.FloatToHalf(splatColor.X);
                colorTarget.G = GSplatHelpers.FloatToHalf(splatColor.Y);
                colorTarget.B = GSplatHelpers.FloatToHalf(splatColor.Z);
                colorTarget.A = GSplatHelpers.FloatToHalf(opacities[i]);

                // Write transform data
                transformATarget.P = centers[i];

                // accumulate bounds
                Vector3.Min(ref min, ref transformATarget.P, out min);
                Vector3.Max(ref max, ref transformATarget.P, out max);

                Quaternion q = rotations[i];
                Vector3 s = scales[i];

                // After normalising and forcing W to be non-negative, W can be rebuilt as sqrt(1 −
                // x² − y² − z²). That is why only X, Y and Z are stored.
                q.Normalize();
                if (q.W < 0.0f)
                {
                    q *= -1.0f; // rotations are the same with -q.
                }

                transformATarget.A = GSplatHelpers.FloatToHalf(q.X);
                transformATarget.B = GSplatHelpers.FloatToHalf(q.Y);

                transformBTarget.X = GSplatHelpers.FloatToHalf(s.X);
                transformBTarget.Y = GSplatHelpers.FloatToHalf(s.Y);
                transformBTarget.Z = GSplatHelpers.FloatToHalf(s.Z);
                transformBTarget.W = GSplatHelpers.FloatToHalf(q.Z);
            }

            aabb = new BoundingBox(min, max);
        }

        /// <summary>
        /// Gathers coefficient k's red, green and blue bytes from the planar shData into one uint,
        /// as bytes 0, 1 and 2. The first group fills only Y, Z and W with coefficients 0–2 and
        /// leaves X untouched. The other groups take coefficients 3–6, 7–10 and 11–14, and each one
        /// is skipped when its target array is null.
        /// </summary>
        protected override void FillSHData(UInt4[] sh12to15Data, UInt4[] sh8to11Data, UInt4[] sh4to7Data, UInt4[] sh1to3Data)
        {
            if (shData is null)
            {
                return;
            }

            for (int i = 0; i < NumSplats; ++i)
            {
                int dataIndex = i * 45;

                ref UInt4 sh1to3Target = ref sh1to3Data[i];
                // For example, red 128, green 64 and blue 200 pack to 128 | 64 << 8 | 200 << 16.
                sh1to3Target.Y = (uint)(shData[dataIndex] | (shData[dataIndex + 15] << 8) | (shData[dataIndex + 30] << 16));
                sh1to3Target.Z = (uint)(shData[dataIndex + 1] | (shData[dataIndex + 16] << 8) | (shData[dataIndex + 31] << 16));
                sh1to3Target.W = (uint)(shData[dataIndex + 2] | (shData[dataIndex + 17] << 8) | (shData[dataIndex + 32] << 16));

                if (sh4to7Data is not null)
                {
                    ref UInt4 sh4to7Target = ref sh4to7Data[i];
                    sh4to7Target.X = (uint)(shData[dataIndex + 3] | (shData[dataIndex + 18] << 8) | (shData[dataIndex + 33] << 16));
                    sh4to7Target.Y = (uint)(shData[dataIndex + 4] | (shData[dataIndex + 19] << 8) | (shData[dataIndex + 34] << 16));
                    sh4to7Target.Z = (uint)(shData[dataIndex + 5] | (shData[dataIndex + 20] << 8) | (shData[dataIndex + 35] << 16));
                    sh4to7Target.W = (uint)(shData[dataIndex + 6] | (shData[dataIndex + 21] << 8) | (shData[dataIndex + 36] << 16));
                }

                if (sh8to11Data is not null)
                {
                    ref UInt4 sh8to11Target = ref sh8to11Data[i];
                    sh8to11Target.X = (uint)(shData[dataIndex + 7] | (shData[dataIndex + 22] << 8) | (shData[dataIndex + 37] << 16));
                    sh8to11Target.Y = (uint)(shData[dataIndex + 8] | (shData[dataIndex + 23] << 8) | (shData[dataIndex + 38] << 16));
                    sh8to11Target.Z = (uint)(shData[dataIndex + 9] | (shData[dataIndex + 24] << 8) | (shData[dataIndex + 39] << 16));
                    sh8to11Target.W = (uint)(shData[dataIndex + 10] | (shData[dataIndex + 25] << 8) | (shData[dataIndex + 40] << 16));
                }

                if (sh12to15Data is not null)
                {
                    ref UInt4 sh12to15Target = ref sh12to15Data[i];
                    sh12to15Target.X = (uint)(shData[dataIndex + 11] | (shData[dataIndex + 26] << 8) | (shData[dataIndex + 41] << 16));
                    sh12to15Target.Y = (uint)(shData[dataIndex + 12] | (shData[dataIndex + 27] << 8) | (shData[dataIndex + 42] << 16));
                    sh12to15Target.Z = (uint)(shData[dataIndex + 13] | (shData[dataIndex + 28] << 8) | (shData[dataIndex + 43] << 16));
                    sh12to15Target.W = (uint)(shData[dataIndex + 14] | (shData[dataIndex + 29] << 8) | (shData[dataIndex + 44] << 16));
                }
            }
        }

        public override unsafe bool GetCentersData(out nint centersDataPtr, out uint centersDataSize, out LayoutDescription layoutDescription)
        {
            // The pinned handle stays held until Dispose. This and SetupSorterInternal share
            // one handle for the current centers array, freed there.
            PinCenters();
            centersDataPtr = centersGCHandle.AddrOfPinnedObject();
            // Byte size of the NumSplats valid centres at 12 bytes each, not the full array
            // length.
            centersDataSize = (uint)(NumSplats * Marshal.SizeOf<Vector3>());
            layoutDescription = CentersLayout;
            return true;
        }

        protected override unsafe void SetupSorterInternal()
        {
            PinCenters();
            // The last argument is the texel count of the data textures, which can exceed
            // NumSplats.
            splatSorter.Init(centersGCHandle.AddrOfPinnedObject(), (uint)Marshal.SizeOf<Vector3>(), (uint)NumSplats, (uint)(TextureSize.Width * TextureSize.Height));
        }

        /// <summary>
        /// Builds a new array on every call, repacking rotation and converting colour and opacity
        /// to bytes with rounding and clamping. For example, 0.5 × 255 = 127.5 rounds to 128.
        /// </summary>
        public override Span<Splat.Splat> GetSplats()
        {
            if (!IsValid)
            {
                return Span<Splat.Splat>.Empty;
            }

            var splats = new Splat.Splat[NumSplats];
            for (int i = 0; i < NumSplats; ++i)
            {
                ref Splat.Splat splat = ref splats[i];

                splat.Position = centers[i];
                splat.Scale = scales[i];

                Quaternion q = rotations[i];
                splat.PackRotation(ref q);

                Vector3 colorVec = colors[i];
                byte r = (byte)Math.Clamp((int)MathF.Round(colorVec.X * 255f), 0, 255);
                byte g = (byte)Math.Clamp((int)MathF.Round(colorVec.Y * 255f), 0, 255);
                byte b = (byte)Math.Clamp((int)MathF.Round(colorVec.Z * 255f), 0, 255);
                byte a = (byte)Math.Clamp((int)MathF.Round(opacities[i] * 255f), 0, 255);
                splat.PackedColor = new Evergine.Common.Graphics.Color(r, g, b, a);
            }

            return splats;
        }

        public override Span<byte> GetSHData()
        {
            if (!IsValid || shData is null)
            {
                return Span<byte>.Empty;
            }

            // Returns a span over the internal buffer, so writes through it change the scene's SH
            // bytes.
            return shData;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Frees the pin so the centers array can be collected once it is nulled below.
            if (centersGCHandle.IsAllocated)
            {
                centersGCHandle.Free();
            }

            centers = null;
            rotations = null;
            scales = null;
            colors = null;
            opacities = null;
            shData = null;
        }

        /// <summary>
        /// Keeps exactly one pin. If the handle already targets the current centers array it is
        /// reused; otherwise the old pin is freed before the current array is pinned, so replacing
        /// centers does not leave a stale pin.
        /// </summary>
        private void PinCenters()
        {
            if (centersGCHandle.IsAllocated && ReferenceEquals(centersGCHandle.Target, centers))
            {
                return;
            }

            if (centersGCHandle.IsAllocated)
            {
                centersGCHandle.Free();
            }

            centersGCHandle = GCHandle.Alloc(centers, GCHandleType.Pinned);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float Mix(float min, float max, float s)
        {
            // Linear interpolation where s = 0 gives min and s = 1 gives max. For example, Mix(-2,
            // 2, 0.25) = -1.
            return (1.0f - s) * min + s * max;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte QuantizeSH(float value)
        {
            // Maps [-4, 4] onto [0, 255] and clamps anything outside. For example, -4 gives 0, 4
            // gives 255, and 0 gives round(127.5) = 128.
            return (byte)Math.Clamp(MathF.Round((value + 4f) * 255.0f / 8.0f), 0f, 255f);
        }

        private static Vector3 ConvertPosition(Vector3 position)
        {
            // Rotates the position by +90 degrees about X, so (x, y, z) becomes (x, −z, y).
            // ConvertRotation applies the same turn to orientations.
            return new Vector3(position.X, -position.Z, position.Y);
        }

        /// <summary>
        /// Pre-multiplies by the quaternion (1/√2, 0, 0, 1/√2), which is the same +90-degree turn
        /// about X that ConvertPosition applies to positions.
        /// </summary>
        private static Quaternion ConvertRotation(Quaternion rotation)
        {
            return new Quaternion(
                Sqrt2Inv * (rotation.X + rotation.W),
                Sqrt2Inv * (rotation.Y - rotation.Z),
                Sqrt2Inv * (rotation.Y + rotation.Z),
                Sqrt2Inv * (rotation.W - rotation.X));
        }

        // Decode 30-bit packed quaternion: largest-three encoded in 3×10-bit + 2-bit mode
        private static Quaternion DecodeRotation(uint v)
        {
            // Each 10-bit field is mapped from [0, 1] to [−1/√2, 1/√2]. Raw 0 gives −0.7071 and
            // raw 1023 gives 0.7071.
            float a = (v & 0x3ff) / 1023f;
            float b = ((v >> 10) & 0x3ff) / 1023f;
            float c = ((v >> 20) & 0x3ff) / 1023f;
            int m = ((int)(v >> 30)) & 0x3;

            float a2 = a * Sqrt2 - Sqrt2Inv;
            float b2 = b * Sqrt2 - Sqrt2Inv;
            float c2 = c * Sqrt2 - Sqrt2Inv;
            // Math.Min keeps the square-root argument at zero or above when rounding pushes the
            // sum of squares past 1.
            float missing = MathF.Sqrt(1.0f - Math.Min(1.0f, a2 * a2 + b2 * b2 + c2 * c2));
            // The top two bits choose which slot gets the rebuilt component: 0 for X, 1 for Y, 2
            // for Z and 3 for W. The three decoded values fill the other slots in order.
            return m switch
            {
                0 => new Quaternion(missing, a2, b2, c2),
                1 => new Quaternion(a2, missing, b2, c2),
                2 => new Quaternion(a2, b2, missing, c2),
                _ => new Quaternion(a2, b2, c2, missing),
            };
        }

        /// <summary>
        /// A fileType of "Portable" or "Quality" decides the result directly. Any other value, or
        /// no fileType, falls back to scanning the attributes for one named "shcoef".
        /// </summary>
        private static bool DetermineSH(JsonElement root)
        {
            if (root.TryGetProperty("fileType", out var fileType))
            {
                string type = fileType.GetString();
                if (type == "Portable")
                {
                    return false;
                }
                if (type == "Quality")
                {
                    return true;
                }
            }

            // Check attributes
            if (root.TryGetProperty("attributes", out var attributes))
            {
                foreach (var attr in attributes.EnumerateArray())
                {
                    if (attr.TryGetProperty("name", out var name))
                    {
                        string attrName = name.GetString();
                        if (attrName == "shcoef")
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reads min/max triples for the "scale" and "shcoef" attributes. A later duplicate entry
        /// overwrites an earlier one, and a missing entry leaves that range at zero.
        /// </summary>
        private static CompressInfo ParseCompressInfo(JsonElement root)
        {
            CompressInfo info = default;

            if (!root.TryGetProperty("attributes", out var attributes))
            {
                return info;
            }

            foreach (var attr in attributes.EnumerateArray())
            {
                if (!attr.TryGetProperty("name", out var nameElement))
                {
                    continue;
                }

                string name = nameElement.GetString();

                if (name == "scale" && attr.TryGetProperty("min", out var scaleMin) &&
                    attr.TryGetProperty("max", out var scaleMax))
                {
                    info.ScaleMin = ParseVec3(scaleMin);
                    info.ScaleMax = ParseVec3(scaleMax);
                }
                else if (name == "shcoef" && attr.TryGetProperty("min", out var shMin) &&
                         attr.TryGetProperty("max", out var shMax))
                {
                    info.SHMin = ParseVec3(shMin);
                    info.SHMax = ParseVec3(shMax);
                }
            }

            return info;
        }

        /// <summary>
        /// Expects at least three numeric elements. A shorter array throws when it is indexed.
        /// </summary>
        private static Vector3 ParseVec3(JsonElement array)
        {
            return new Vector3(
                array[0].GetSingle(),
                array[1].GetSingle(),
                array[2].GetSingle()
            );
        }

        /// <summary>
        /// One LOD entry of a unit. Offset is a byte offset into data.bin, and it is doubled for
        /// shcoef.bin.
        /// </summary>
        private struct LodInfo
        {
            public int Points;
            public long Offset;
            public int Size;
        }

        private struct UnitInfo
        {
            public short X, Y; // Grid coordinates
            public List<LodInfo> Lods;
        }

        /// <summary>
        /// Each unit record is 4 bytes of grid coordinates followed by totalLevels entries of 16
        /// bytes each, so 3 levels make a 52-byte record. The loop starts a new record while at
        /// least 4 bytes remain. A truncated LOD entry makes the little-endian reads throw on the
        /// short span.
        /// </summary>
        private static List<UnitInfo> ParseIndexBin(byte[] data, int totalLevels)
        {
            var units = new List<UnitInfo>();
            int baseOffset = 0;
            while (baseOffset < data.Length - 3)
            {
                // Each unit record: 2+2 for grid coords, then totalLevels * (4 + 8 + 4) for LOD entries
                short grid_x = BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(baseOffset)); baseOffset += 2;
                short grid_y = BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(baseOffset)); baseOffset += 2;

                var lodList = new List<LodInfo>();
                for (int level = 0; level < totalLevels; level++)
                {
                    int points = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(baseOffset)); baseOffset += 4;
                    long offset = BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(baseOffset)); baseOffset += 8;
                    int size = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(baseOffset)); baseOffset += 4;
                    lodList.Add(new LodInfo { Points = points, Offset = offset, Size = size });
                }

                units.Add(new UnitInfo { X = grid_x, Y = grid_y, Lods = lodList });
            }

            return units;
        }
    }
}
