/*
 * Parses a .ksplat container into per-splat arrays and turns them into the GPU texture data and
 * sorter input that the GSplatScene base class consumes. IsKSplatFile only checks the headers and
 * rewinds the stream. LoadData reads the whole stream, checks the main header and section headers,
 * and decodes every splat into parallel arrays of centers, rotations, scales, colors, opacities
 * and quantized SH bytes. FillTextureData, FillSHData, GetSplats and GetSHData only read those
 * arrays, so they give meaningful results only after a successful LoadData. GetCentersData and
 * SetupSorterInternal share one pinned handle on the centers array, and Dispose frees it.
 */
using System;
using System.Buffers.Binary;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.GaussianSplatting.GSplat.Formats.Splat;
using Evergine.Mathematics;

namespace Evergine.GaussianSplatting.GSplat.Formats.KSplat
{
    /// <summary>
    /// Represents a gaussian splat scene stored in the .ksplat container.
    /// </summary>
    public class KSplatScene : GSplatScene
    {
        /// <summary>
        /// The file opens with a fixed 4096-byte main header, followed by one 1024-byte header per
        /// section, followed by each section's bucket data and splat entries.
        /// </summary>
        private const int MainHeaderSize = 4096;
        private const int SectionHeaderSize = 1024;
        private const float SH_C0 = 0.2820948f;

        /// <summary>
        /// Describes the centers buffer handed out by GetCentersData: one Float3 position per
        /// entry, which matches the memory layout of one Vector3 in the centers array.
        /// </summary>
        private static readonly LayoutDescription CentersLayout = new LayoutDescription()
            .Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position));

        /// <summary>
        /// Indexed by SH degree 0..3: three color channels times 3, 8 or 15 coefficients gives 9,
        /// 24 or 45 stored values per splat.
        /// </summary>
        private static readonly int[] HarmonicsComponentCount = { 0, 9, 24, 45 };

        /// <summary>
        /// Indexed by the header's compression level (0..2). Byte counts and start offsets describe
        /// one splat entry, so level 0 is 12+12+16+4 = 44 bytes before harmonics and levels 1 and 2
        /// are 6+6+8+4 = 24 bytes. ScaleQuantRange becomes the default quantization capacity when a
        /// section header stores zero.
        /// </summary>
        private static readonly CompressionConfig[] CompressionConfigs =
        {
            new CompressionConfig
            {
                // Level 0 stores centers, scales and rotations as 32-bit floats, so its centers
                // ignore buckets and its quant range is unused apart from the default.
                CenterBytes = 12,
                ScaleBytes = 12,
                RotationBytes = 16,
                ColorBytes = 4,
                HarmonicsBytes = 4,
                ScaleStartByte = 12,
                RotationStartByte = 24,
                ColorStartByte = 40,
                HarmonicsStartByte = 44,
                ScaleQuantRange = 1,
            },
            new CompressionConfig
            {
                CenterBytes = 6,
                ScaleBytes = 6,
                RotationBytes = 8,
                ColorBytes = 4,
                HarmonicsBytes = 2,
                ScaleStartByte = 6,
                RotationStartByte = 12,
                ColorStartByte = 20,
                HarmonicsStartByte = 24,
                ScaleQuantRange = 32767,
            },
            new CompressionConfig
            {
                CenterBytes = 6,
                ScaleBytes = 6,
                RotationBytes = 8,
                ColorBytes = 4,
                HarmonicsBytes = 1,
                ScaleStartByte = 6,
                RotationStartByte = 12,
                ColorStartByte = 20,
                HarmonicsStartByte = 24,
                ScaleQuantRange = 32767,
            },
        };

        /// <summary>
        /// These arrays run in parallel, each with one element per splat, and they are filled in
        /// file order across sections by LoadData.
        /// </summary>
        private Vector3[] centers;
        private Quaternion[] rotations;
        private Vector3[] scales;
        private Vector3[] colors;
        private float[] opacities;
        /// <summary>
        /// 45 bytes per splat, split into three 15-byte blocks. Each byte holds one coefficient
        /// quantized by QuantizeSH, and unset slots hold QuantizeSH(0).
        /// </summary>
        private byte[] shData;
        /// <summary>
        /// Holds 0, 9, 24 or 45, taken from the highest SH degree found in any non-empty section.
        /// It drives SceneSHBands and the cut-off in PackSHCoeffIfAvailable.
        /// </summary>
        private int shComponentCount;
        /// <summary>
        /// Pins the centers array so its address stays fixed for native consumers. It is allocated
        /// lazily by whichever of GetCentersData or SetupSorterInternal runs first, and it is
        /// released in Dispose.
        /// </summary>
        private GCHandle centersGCHandle;

        /// <summary>
        /// Gets the SH bands of the loaded splat scene.
        /// </summary>
        public override uint SceneSHBands => this.shComponentCount switch
        {
            >= 45 => 3,
            >= 24 => 2,
            >= 9 => 1,
            _ => 0,
        };

        /// <summary>
        /// Checks if a stream contains a ksplat file.
        /// </summary>
        /// <param name="stream">Stream to check.</param>
        /// <returns>Returns true if the stream contains a ksplat file. Otherwise, returns false.</returns>
        public static bool IsKSplatFile(Stream stream)
        {
            // The finally block rewinds the stream on every return path, including exceptions, so
            // a later LoadData starts from a known position.
            try
            {
                stream.Seek(0, SeekOrigin.Begin);
                if (stream.Length < MainHeaderSize)
                {
                    return false;
                }

                // Bytes 0..21 cover every main-header field checked here: version bytes at 0 and
                // 1, section count at 4, splat count at 16 and compression level at 20.
                Span<byte> main = stackalloc byte[22];
                if (stream.Read(main) != main.Length)
                {
                    return false;
                }

                byte major = main[0];
                byte minor = main[1];
                if (major != 0 || minor < 1)
                {
                    return false;
                }

                uint maxSections = BinaryPrimitives.ReadUInt32LittleEndian(main[4..]);
                uint splatCount = BinaryPrimitives.ReadUInt32LittleEndian(main[16..]);
                ushort compressionLevel = BinaryPrimitives.ReadUInt16LittleEndian(main[20..]);

                if (splatCount == 0 || compressionLevel > 2 || maxSections == 0)
                {
                    return false;
                }

                // The file must be at least large enough for the main header plus all section
                // headers. The long cast keeps the product from overflowing for a large section
                // count.
                return stream.Length >= MainHeaderSize + ((long)maxSections * SectionHeaderSize);
            }
            finally
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Loads a ksplat file from stream.
        /// </summary>
        /// <param name="stream">Stream to load.</param>
        /// <returns>Returns true if the file was loaded successfully. Otherwise, returns false.</returns>
        public override bool LoadData(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);

            // The whole stream is copied into one array so that all later offsets are absolute
            // indices into it.
            byte[] file;
            using (var memStream = new MemoryStream())
            {
                stream.CopyTo(memStream);
                file = memStream.ToArray();
            }

            if (file.Length < MainHeaderSize)
            {
                return false;
            }

            byte major = file[0];
            byte minor = file[1];
            if (major != 0 || minor < 1)
            {
                return false;
            }

            // These are the same header fields that IsKSplatFile validates. A zero section count
            // is not rejected here, but it makes both section loops do nothing.
            uint numSections = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(4));
            uint numSplats = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(16));
            ushort compressionLevel = BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(20));

            if (compressionLevel > 2 || numSplats == 0)
            {
                return false;
            }

            // The range at bytes 36 and 40 is used only to dequantize 1-byte harmonics at level 2.
            // A stored zero falls back to -1.5 or 1.5.
            float harmonicsMin = BitConverter.ToSingle(file, 36);
            float harmonicsMax = BitConverter.ToSingle(file, 40);
            if (harmonicsMin == 0)
            {
                harmonicsMin = -1.5f;
            }

            if (harmonicsMax == 0)
            {
                harmonicsMax = 1.5f;
            }

            CompressionConfig cfg = CompressionConfigs[compressionLevel];

            // Rejects files whose section headers would run past the end, comparing in long so the
            // product cannot wrap.
            if ((long)numSections * SectionHeaderSize > file.Length - MainHeaderSize)
            {
                return false;
            }

            // A quick upper bound on the splat count: each splat needs at least its center, scale,
            // rotation and color bytes after the main header. For example, level 1 needs 24 bytes
            // per splat, so a 1 MB body allows at most about 43,500 splats.
            long minBytesPerSplat = cfg.CenterBytes + cfg.ScaleBytes + cfg.RotationBytes + cfg.ColorBytes;
            if (numSplats > (file.Length - MainHeaderSize) / minBytesPerSplat)
            {
                return false;
            }

            // A first pass over the section headers finds the highest SH degree (the ushort at
            // offset 40) among sections that hold splats. This lets shData be sized and
            // shComponentCount be fixed before any splat is decoded.
            int maxComponents = 0;
            for (int i = 0; i < numSections; i++)
            {
                int headerOffset = MainHeaderSize + (i * SectionHeaderSize);
                uint sectionCount = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(headerOffset));
                if (sectionCount == 0)
                {
                    continue;
                }

                ushort headerComponents = BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(headerOffset + 40));
                maxComponents = Math.Max(maxComponents, headerComponents);
            }

            // Degrees above 3 are clamped, so the lookup index stays within the four-entry table.
            this.shComponentCount = HarmonicsComponentCount[Math.Min(maxComponents, 3)];

            this.centers = new Vector3[numSplats];
            this.rotations = new Quaternion[numSplats];
            this.scales = new Vector3[numSplats];
            this.colors = new Vector3[numSplats];
            this.opacities = new float[numSplats];
            if (this.shComponentCount > 0)
            {
                // The buffer always uses 45 bytes per splat, whatever the degree. Filling it with
                // QuantizeSH(0), which is 128, makes missing coefficients decode as zero.
                this.shData = new byte[numSplats * 45];
                this.shData.AsSpan().Fill(QuantizeSH(0f));
            }

            // Points past the last section header to the first section's data. It is advanced at
            // the end of each section iteration.
            int sectionMainValuesOffset = MainHeaderSize + (int)(numSections * SectionHeaderSize);

            int dstIndex = 0;
            for (int sectionIndex = 0; sectionIndex < numSections; sectionIndex++)
            {
                int headerOffset = MainHeaderSize + (sectionIndex * SectionHeaderSize);
                uint sectionSplatCount = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(headerOffset));
                uint sectionMaxSplatCount = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(headerOffset + 4));
                uint bucketSize = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(headerOffset + 8));
                uint bucketCount = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(headerOffset + 12));
                float bucketBlockSize = BitConverter.ToSingle(file, headerOffset + 16);
                ushort bucketStorageSizeBytes = BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(headerOffset + 20));
                uint headerCapacity = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(headerOffset + 24));
                // A zero capacity is replaced with the compression level's default of 1 or 32767.
                if (headerCapacity == 0)
                {
                    headerCapacity = (uint)cfg.ScaleQuantRange;
                }

                uint fullBucketCount = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(headerOffset + 32));
                uint partialBucketCount = BinaryPrimitives.ReadUInt32LittleEndian(file.AsSpan(headerOffset + 36));
                ushort components = BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(headerOffset + 40));

                // Each section can have its own degree, so its entry stride includes only its own
                // harmonics. For example, level 1 with degree 1 gives 24 + 9*2 = 42 bytes.
                int sectionHarmonicsComponents = HarmonicsComponentCount[Math.Min((int)components, 3)];
                int bytesPerSplat = cfg.CenterBytes + cfg.ScaleBytes + cfg.RotationBytes + cfg.ColorBytes + (sectionHarmonicsComponents * cfg.HarmonicsBytes);

                // Rejects sections that overrun their own capacity, that would write past the
                // numSplats slots already allocated, whose full-bucket splat total would overflow
                // a uint, or that are compressed but whose bucket records are too small to hold a
                // 12-byte float3 center.
                if (sectionSplatCount > sectionMaxSplatCount ||
                    sectionSplatCount > numSplats - dstIndex ||
                    (long)fullBucketCount * bucketSize > uint.MaxValue ||
                    (compressionLevel != 0 && bucketCount > 0 && bucketStorageSizeBytes < 12))
                {
                    return false;
                }

                // The section needs room for its bucket records, the 4-byte partial bucket lengths
                // and sectionMaxSplatCount entries. Capacity is used rather than the live count
                // because the next section starts after the full capacity.
                long sectionEnd = (long)sectionMainValuesOffset
                    + ((long)bucketStorageSizeBytes * bucketCount)
                    + ((long)partialBucketCount * 4)
                    + ((long)bytesPerSplat * sectionMaxSplatCount);
                if (sectionEnd > file.Length)
                {
                    return false;
                }

                int sectionDataSize = bytesPerSplat * (int)sectionMaxSplatCount;

                // A quantized center spans plus or minus half a bucket block around the bucket
                // center. For example, with a block size of 5 and a capacity of 32767, one step is
                // 5/2/32767, about 7.6e-5 units.
                float positionScale = bucketBlockSize / 2.0f / headerCapacity;
                // Section data is laid out as a partial bucket length table (4 bytes per partial
                // bucket), then the bucket records, then the splat entries.
                uint fullBucketSplats = fullBucketCount * bucketSize;
                uint partialBucketLengthsSize = partialBucketCount * 4;
                int bucketStorageFullSizeBytes = (bucketStorageSizeBytes * (int)bucketCount) + (int)partialBucketLengthsSize;
                int bucketCentersStart = sectionMainValuesOffset + (int)partialBucketLengthsSize;
                ReadOnlySpan<byte> partialBucketLengths = file.AsSpan(sectionMainValuesOffset, (int)partialBucketLengthsSize);

                int dataOffset = sectionMainValuesOffset + bucketStorageFullSizeBytes;

                // Partial buckets come after the full ones, so walking through them starts at
                // bucket index fullBucketCount and splat index fullBucketSplats.
                uint currentBucket = fullBucketCount;
                uint currentBucketStart = fullBucketSplats;

                for (int i = 0; i < sectionSplatCount; i++)
                {
                    int entryOffset = dataOffset + (i * bytesPerSplat);

                    uint bucketIndex;
                    // Full buckets all hold bucketSize splats, so their index is a plain division:
                    // with bucketSize 256, splat 600 is in bucket 2. Partial buckets have variable
                    // lengths and are walked in order.
                    if (i < fullBucketSplats)
                    {
                        bucketIndex = (uint)(i / bucketSize);
                    }
                    else
                    {
                        // Moves to the next partial bucket once i reaches the end of the current
                        // one. For example, with 512 full-bucket splats and partial lengths [100,
                        // 50], splats 512..611 use bucket 2 and splat 612 switches to bucket 3.
                        // The cursor advances at most one bucket per splat.
                        uint partialBucketIndex = currentBucket - fullBucketCount;
                        if (partialBucketIndex >= partialBucketCount)
                        {
                            return false;
                        }

                        uint bucketLength = BinaryPrimitives.ReadUInt32LittleEndian(partialBucketLengths.Slice((int)partialBucketIndex * 4));
                        if (i >= currentBucketStart + bucketLength)
                        {
                            currentBucket++;
                            currentBucketStart += bucketLength;
                        }

                        bucketIndex = currentBucket;
                    }

                    float cx, cy, cz;
                    if (compressionLevel == 0)
                    {
                        cx = BitConverter.ToSingle(file, entryOffset);
                        cy = BitConverter.ToSingle(file, entryOffset + 4);
                        cz = BitConverter.ToSingle(file, entryOffset + 8);
                    }
                    else
                    {
                        // Compressed centers are offsets from the bucket's float3 center, which is
                        // read with a 12-byte stride from bucketCentersStart.
                        if (bucketIndex >= bucketCount)
                        {
                            return false;
                        }

                        int bucketCenterBase = bucketCentersStart + ((int)bucketIndex * 12);
                        float bx = BitConverter.ToSingle(file, bucketCenterBase);
                        float by = BitConverter.ToSingle(file, bucketCenterBase + 4);
                        float bz = BitConverter.ToSingle(file, bucketCenterBase + 8);
                        // The ushort minus uint subtraction wraps in uint, and the int cast turns
                        // it back into a signed offset. With a capacity of 32767, a stored 40000
                        // gives +7233 steps and a stored 0 gives -32767 steps, which is minus half
                        // a block.
                        cx = ((int)(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(entryOffset)) - headerCapacity) * positionScale) + bx;
                        cy = ((int)(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(entryOffset + 2)) - headerCapacity) * positionScale) + by;
                        cz = ((int)(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(entryOffset + 4)) - headerCapacity) * positionScale) + bz;
                    }

                    this.centers[dstIndex] = new Vector3(cx, cy, cz);

                    int scaleOffset = entryOffset + cfg.ScaleStartByte;
                    float sx, sy, sz;
                    if (compressionLevel == 0)
                    {
                        sx = BitConverter.ToSingle(file, scaleOffset);
                        sy = BitConverter.ToSingle(file, scaleOffset + 4);
                        sz = BitConverter.ToSingle(file, scaleOffset + 8);
                    }
                    else
                    {
                        // Compressed scales and rotations are IEEE half floats, widened by
                        // DecodeFloat16.
                        sx = DecodeFloat16(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(scaleOffset)));
                        sy = DecodeFloat16(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(scaleOffset + 2)));
                        sz = DecodeFloat16(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(scaleOffset + 4)));
                    }

                    this.scales[dstIndex] = new Vector3(sx, sy, sz);

                    int rotationOffset = entryOffset + cfg.RotationStartByte;
                    float qw, qx, qy, qz;
                    if (compressionLevel == 0)
                    {
                        qw = BitConverter.ToSingle(file, rotationOffset);
                        qx = BitConverter.ToSingle(file, rotationOffset + 4);
                        qy = BitConverter.ToSingle(file, rotationOffset + 8);
                        qz = BitConverter.ToSingle(file, rotationOffset + 12);
                    }
                    else
                    {
                        qw = DecodeFloat16(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(rotationOffset)));
                        qx = DecodeFloat16(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(rotationOffset + 2)));
                        qy = DecodeFloat16(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(rotationOffset + 4)));
                        qz = DecodeFloat16(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(rotationOffset + 6)));
                    }

                    // The file stores W first, while the Quaternion constructor takes X, Y, Z, W.
                    this.rotations[dstIndex] = new Quaternion(qx, qy, qz, qw);

                    int colorOffset = entryOffset + cfg.ColorStartByte;
                    byte r = file[colorOffset];
                    byte g = file[colorOffset + 1];
                    byte b = file[colorOffset + 2];
                    byte a = file[colorOffset + 3];

                    this.colors[dstIndex] = new Vector3(r / 255f, g / 255f, b / 255f);
                    // The clamp keeps the logit finite. Applying the sigmoid to the logit gives
                    // back the clamped alpha, so a stored 128 yields about 0.502, 0 yields 1e-6
                    // and 255 yields 0.999999.
                    float alpha = Math.Clamp(a / 255f, 1e-6f, 0.999999f);
                    float opacity = 1f / (1f + MathF.Exp(-MathF.Log(alpha / (1f - alpha))));
                    this.opacities[dstIndex] = opacity;

                    // Sections below the scene's highest degree write fewer values. Their
                    // remaining slots keep QuantizeSH(0), which the buffer was filled with when
                    // allocated.
                    if (this.shData != null && sectionHarmonicsComponents > 0)
                    {
                        // Each splat's harmonics follow its color bytes, using the section's
                        // component count and the level's byte width.
                        int harmonicsOffsetBase = entryOffset + cfg.HarmonicsStartByte;
                        int dstBase = dstIndex * 45;

                        for (int srcComponent = 0; srcComponent < sectionHarmonicsComponents; srcComponent++)
                        {
                            // The 4-byte case reads floats, the 2-byte case reads half floats, and
                            // the 1-byte case maps 0..255 linearly onto
                            // harmonicsMin..harmonicsMax.
                            float coeff = cfg.HarmonicsBytes switch
                            {
                                4 => BitConverter.ToSingle(file, harmonicsOffsetBase + (srcComponent * 4)),
                                2 => DecodeFloat16(BinaryPrimitives.ReadUInt16LittleEndian(file.AsSpan(harmonicsOffsetBase + (srcComponent * 2)))),
                                _ => harmonicsMin + ((file[harmonicsOffsetBase + srcComponent] / 255f) * (harmonicsMax - harmonicsMin)),
                            };

                            int dstCoeff;
                            // Source values come in groups per degree: 3-wide groups for the first
                            // 9, 5-wide for the next 15 and 7-wide for the last 21. The quotient
                            // picks one of the three 15-byte blocks and the remainder picks a slot
                            // inside it. For example, source 10 goes to block 0 slot 4
                            // (destination 4), and source 31 goes to block 1 slot 8 (destination
                            // 23).
                            if (srcComponent < 9)
                            {
                                int shBand = srcComponent / 3;
                                int coefficient = srcComponent % 3;
                                dstCoeff = (shBand * 15) + coefficient;
                            }
                            else if (srcComponent < 24)
                            {
                                int srcL1Offset = srcComponent - 9;
                                int shBand = srcL1Offset / 5;
                                int coefficient = (srcL1Offset % 5) + 3;
                                dstCoeff = (shBand * 15) + coefficient;
                            }
                            else
                            {
                                int srcL2Offset = srcComponent - 24;
                                int shBand = srcL2Offset / 7;
                                int coefficient = (srcL2Offset % 7) + 8;
                                dstCoeff = (shBand * 15) + coefficient;
                            }

                            // With at most 45 source components, the largest destination is 2*15 +
                            // 14 = 44, so this check never skips a value the table produces.
                            if (dstCoeff < 45)
                            {
                                this.shData[dstBase + dstCoeff] = QuantizeSH(coeff);
                            }
                        }
                    }

                    dstIndex++;
                }

                // Skips this section's full entry capacity plus its bucket area, matching the
                // sectionEnd bound checked earlier.
                sectionMainValuesOffset += sectionDataSize + bucketStorageFullSizeBytes;
            }

            this.NumSplats = (int)numSplats;
            return true;
        }

        /// <summary>
        /// Fills the texture data.
        /// </summary>
        protected override void FillTextureData(GSplatHelpers.ColorHalf[] colorData, GSplatHelpers.TransformA[] transformAData, GSplatHelpers.TransformB[] transformBData, out BoundingBox aabb)
        {
            // Bounds start inverted and are widened by every center. LoadData rejects a zero splat
            // count, so after a successful load the box is always valid.
            Vector3 min = new Vector3(float.MaxValue);
            Vector3 max = new Vector3(float.MinValue);

            for (int i = 0; i < this.NumSplats; i++)
            {
                ref GSplatHelpers.ColorHalf color = ref colorData[i];
                ref GSplatHelpers.TransformA tA = ref transformAData[i];
                ref GSplatHelpers.TransformB tB = ref transformBData[i];

                ref Vector3 rgb = ref this.colors[i];
                color.R = GSplatHelpers.FloatToHalf(rgb.X);
                color.G = GSplatHelpers.FloatToHalf(rgb.Y);
                color.B = GSplatHelpers.FloatToHalf(rgb.Z);
                color.A = GSplatHelpers.FloatToHalf(this.opacities[i]);

                tA.P = this.centers[i];
                Vector3.Min(ref min, ref tA.P, out min);
                Vector3.Max(ref max, ref tA.P, out max);

                // Normalizing and flipping the sign so that W is at least zero describes the same
                // rotation. Because the result has unit length and W is non-negative, W can be
                // rebuilt from X, Y and Z, so only those three are stored.
                Quaternion rotation = this.rotations[i];
                ref Vector3 scale = ref this.scales[i];
                rotation.Normalize();
                if (rotation.W < 0)
                {
                    rotation *= -1;
                }

                tA.A = GSplatHelpers.FloatToHalf(rotation.X);
                tA.B = GSplatHelpers.FloatToHalf(rotation.Y);
                tB.X = GSplatHelpers.FloatToHalf(scale.X);
                tB.Y = GSplatHelpers.FloatToHalf(scale.Y);
                tB.Z = GSplatHelpers.FloatToHalf(scale.Z);
                tB.W = GSplatHelpers.FloatToHalf(rotation.Z);
            }

            aabb = new BoundingBox(min, max);
        }

        /// <summary>
        /// Fills SH texture data.
        /// </summary>
        protected override void FillSHData(UInt4[] sh12to15Data, UInt4[] sh8to11Data, UInt4[] sh4to7Data, UInt4[] sh1to3Data)
        {
            // Without any SH data, the caller's arrays are left as they are.
            if (this.shData == null)
            {
                return;
            }

            for (int i = 0; i < this.NumSplats; i++)
            {
                int srcBase = i * 45;

                ref UInt4 sh1to3Entry = ref sh1to3Data[i];
                // Each packed value combines the same slot from all three 15-byte blocks. Slots
                // 0..14 are spread in order over the four texture arrays.
                sh1to3Entry.Y = this.PackSHCoeffIfAvailable(srcBase, 0);
                sh1to3Entry.Z = this.PackSHCoeffIfAvailable(srcBase, 1);
                sh1to3Entry.W = this.PackSHCoeffIfAvailable(srcBase, 2);

                // ----- SH4TO7 -----
                if (sh4to7Data != null)
                {
                    ref UInt4 sh4to7Entry = ref sh4to7Data[i];
                    sh4to7Entry.X = this.PackSHCoeffIfAvailable(srcBase, 3);
                    sh4to7Entry.Y = this.PackSHCoeffIfAvailable(srcBase, 4);
                    sh4to7Entry.Z = this.PackSHCoeffIfAvailable(srcBase, 5);
                    sh4to7Entry.W = this.PackSHCoeffIfAvailable(srcBase, 6);
                }

                // ----- SH8TO11 -----
                if (sh8to11Data != null)
                {
                    ref UInt4 sh8to11Entry = ref sh8to11Data[i];
                    sh8to11Entry.X = this.PackSHCoeffIfAvailable(srcBase, 7);
                    sh8to11Entry.Y = this.PackSHCoeffIfAvailable(srcBase, 8);
                    sh8to11Entry.Z = this.PackSHCoeffIfAvailable(srcBase, 9);
                    sh8to11Entry.W = this.PackSHCoeffIfAvailable(srcBase, 10);
                }

                // ----- SH12TO15 -----
                if (sh12to15Data != null)
                {
                    ref UInt4 sh12to15Entry = ref sh12to15Data[i];
                    sh12to15Entry.X = this.PackSHCoeffIfAvailable(srcBase, 11);
                    sh12to15Entry.Y = this.PackSHCoeffIfAvailable(srcBase, 12);
                    sh12to15Entry.Z = this.PackSHCoeffIfAvailable(srcBase, 13);
                    sh12to15Entry.W = this.PackSHCoeffIfAvailable(srcBase, 14);
                }
            }
        }

        /// <summary>
        /// Gets centers information.
        /// </summary>
        public override bool GetCentersData(out nint centersDataPtr, out uint centersDataSize, out LayoutDescription layoutDescription)
        {
            // The pinned handle is created once and shared with SetupSorterInternal, so calling
            // either or both methods pins the array only once.
            if (!this.centersGCHandle.IsAllocated)
            {
                this.centersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
            }

            centersDataPtr = this.centersGCHandle.AddrOfPinnedObject();
            centersDataSize = (uint)(this.centers.Length * Marshal.SizeOf<Vector3>());
            layoutDescription = CentersLayout;
            return true;
        }

        /// <summary>
        /// Setup the gaussian splat scene sorter
        /// </summary>
        protected override void SetupSorterInternal()
        {
            if (!this.centersGCHandle.IsAllocated)
            {
                this.centersGCHandle = GCHandle.Alloc(this.centers, GCHandleType.Pinned);
            }

            // The sorter receives the pinned centers address, a stride of one Vector3, the splat
            // count, and the texel count of the scene texture.
            this.splatSorter.Init(
                this.centersGCHandle.AddrOfPinnedObject(),
                (uint)Marshal.SizeOf<Vector3>(),
                (uint)this.centers.Length,
                (uint)(this.TextureSize.Width * this.TextureSize.Height));
        }

        /// <summary>
        /// Gets the splat scene as an array of compact splats.
        /// </summary>
        public override Span<Splat.Splat> GetSplats()
        {
            if (!this.IsValid)
            {
                return Span<Splat.Splat>.Empty;
            }

            // A new array is built on every call. Colors and opacity are converted back to bytes
            // with rounding, so an opacity of 0.502 becomes 128.
            Splat.Splat[] result = new Splat.Splat[this.NumSplats];
            for (int i = 0; i < this.NumSplats; i++)
            {
                ref Splat.Splat splat = ref result[i];
                splat.Position = this.centers[i];
                splat.Scale = this.scales[i];

                Quaternion rotation = this.rotations[i];
                splat.PackRotation(ref rotation);

                Vector3 color = this.colors[i];
                byte r = (byte)Math.Clamp((int)MathF.Round(color.X * 255f), 0, 255);
                byte g = (byte)Math.Clamp((int)MathF.Round(color.Y * 255f), 0, 255);
                byte b = (byte)Math.Clamp((int)MathF.Round(color.Z * 255f), 0, 255);
                byte a = (byte)Math.Clamp((int)MathF.Round(this.opacities[i] * 255f), 0, 255);
                splat.PackedColor = new Evergine.Common.Graphics.Color(r, g, b, a);
            }

            return result;
        }

        /// <summary>
        /// Gets the splat SH data.
        /// </summary>
        public override Span<byte> GetSHData()
        {
            if (!this.IsValid || this.shData == null)
            {
                return Span<byte>.Empty;
            }

            // The array converts to a span over the scene's own buffer, so writes through the
            // returned span change shData.
            return this.shData;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The handle is freed before the arrays are dropped, so the centers array is no longer
            // pinned once this object is disposed.
            if (this.centersGCHandle.IsAllocated)
            {
                this.centersGCHandle.Free();
            }

            this.centers = null;
            this.rotations = null;
            this.scales = null;
            this.colors = null;
            this.opacities = null;
            this.shData = null;
        }

        private uint PackSHCoeffIfAvailable(int srcBase, int coefficient)
        {
            // Gives the highest slot index that holds data in each block: 45 components give 14,
            // 24 give 7, 9 give 2 and 0 give -1. Slots beyond that return 0 without reading
            // shData.
            int shDegree = (this.shComponentCount / 3) - 1;
            if (shDegree < coefficient)
            {
                return 0;
            }

            return this.PackSHCoeff(srcBase, coefficient);
        }

        private uint PackSHCoeff(int srcBase, int coefficient)
        {
            // Takes slot `coefficient` from the three 15-byte blocks and packs them into bits
            // 0..7, 8..15 and 16..23.
            return this.shData[srcBase + coefficient]
                | ((uint)this.shData[srcBase + 15 + coefficient] << 8)
                | ((uint)this.shData[srcBase + 30 + coefficient] << 16);
        }

        /// <summary>
        /// Maps the range -4..4 onto 0..255 with a step of 8/255. Zero gives 127.5, which
        /// MathF.Round's round-half-to-even turns into 128, while -4 gives 0 and 4 gives 255.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static byte QuantizeSH(float value)
        {
            // Positive and negative SH coefficients are clamped to [-4..4] and encoded as u8 in [0..255].
            return (byte)Math.Clamp(MathF.Round((value + 4.0f) * 31.875f), 0, 255);
        }

        /// <summary>
        /// Widens an IEEE 754 half float to a float by rebuilding the sign, exponent and mantissa
        /// bits. For example, 0x3C00 has exponent 15 and mantissa 0, which becomes exponent 127,
        /// that is 1.0f.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float DecodeFloat16(ushort encoded)
        {
            int sign = (encoded >> 15) & 0x1;
            int exponent = (encoded >> 10) & 0x1F;
            int mantissa = encoded & 0x3FF;

            // Subnormal halves are renormalized by shifting the mantissa until its hidden bit
            // appears. For example, 0x0001 shifts ten times to exponent -24, giving 2^-24.
            if (exponent == 0)
            {
                if (mantissa == 0)
                {
                    return sign == 0 ? 0.0f : -0.0f;
                }

                int m = mantissa;
                int e = -14;
                while ((m & 0x400) == 0)
                {
                    m <<= 1;
                    e -= 1;
                }

                m &= 0x3FF;
                int adjustedExponent = e + 127;
                int adjustedMantissa = m << 13;
                return BitConverter.Int32BitsToSingle((sign << 31) | (adjustedExponent << 23) | adjustedMantissa);
            }

            if (exponent == 0x1F)
            {
                if (mantissa != 0)
                {
                    return float.NaN;
                }

                return sign == 0 ? float.PositiveInfinity : float.NegativeInfinity;
            }

            // Normal values rebias the exponent from 15 to 127 and widen the 10-bit mantissa to 23
            // bits.
            int normalized = exponent - 15 + 127;
            int normalizedMantissa = mantissa << 13;
            return BitConverter.Int32BitsToSingle((sign << 31) | (normalized << 23) | normalizedMantissa);
        }

        /// <summary>
        /// Describes one compression level's splat entry: the byte width of each attribute and
        /// where each attribute starts within the entry.
        /// </summary>
        private struct CompressionConfig
        {
            public int CenterBytes;
            public int ScaleBytes;
            public int RotationBytes;
            public int ColorBytes;
            public int HarmonicsBytes;
            public int ScaleStartByte;
            public int RotationStartByte;
            public int ColorStartByte;
            public int HarmonicsStartByte;
            public int ScaleQuantRange;
        }
    }
}
