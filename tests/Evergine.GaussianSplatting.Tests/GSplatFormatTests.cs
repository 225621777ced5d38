/*
 * Checks that each splat format reader turns hand-built bytes into the expected splats, that the
 * .splat and compressed PLY exporters read back through their own readers, and that the native
 * sorter orders centers by depth. Most tests build a file in memory, probe it with the format's
 * static Is…File check, then pass it to Load, which rewinds the stream and asserts that LoadData
 * succeeds. The constructor creates an application before any scene is made. SourceSplats supplies
 * three distinct splats that both export tests share.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Evergine.Framework;
using Evergine.GaussianSplatting.GSplat.Formats.CompressedPLY;
using Evergine.GaussianSplatting.GSplat.Formats.KSplat;
using Evergine.GaussianSplatting.GSplat.Formats.PLY;
using Evergine.GaussianSplatting.GSplat.Formats.Sog;
using Evergine.GaussianSplatting.GSplat.Formats.Splat;
using Evergine.GaussianSplatting.GSplat.Formats.Spz;
using Evergine.GaussianSplatting.Sorter;
using Evergine.Mathematics;
using SkiaSharp;
using Xunit;

namespace Evergine.GaussianSplatting.Tests
{
    public class GSplatFormatTests
    {
        public GSplatFormatTests()
        {
            // Scenes resolve their graphics services from the running application; reading and
            // exporting do not use them.
            _ = new TestApplication();
        }

        [Fact]
        public void ExportAsSplat_ReadsBackTheSameSplats()
        {
            Splat[] source = SourceSplats();
            // A .splat file is the raw Splat structs back to back, so the source array
            // reinterpreted as bytes is already a valid three-splat file.
            var scene = Load(new SplatScene(), new MemoryStream(MemoryMarshal.AsBytes(source.AsSpan()).ToArray()));

            var exported = new MemoryStream();
            Assert.Equal(source.Length, scene.ExportAsSplat(exported));

            // The export leaves the stream at its end. The probe reads from the start, and Load
            // rewinds again whatever the probe did.
            exported.Position = 0;
            Assert.True(SplatScene.IsSplatFile(exported));
            // Export and re-import must be lossless here: every field of every splat has to
            // compare equal.
            Assert.Equal(source, Load(new SplatScene(), exported).GetSplats().ToArray());
        }

        [Fact]
        public void ExportAsCompressedPLY_ReadsBackWithinQuantization()
        {
            Splat[] source = SourceSplats();
            var scene = Load(new SplatScene(), new MemoryStream(MemoryMarshal.AsBytes(source.AsSpan()).ToArray()));

            var exported = new MemoryStream();
            Assert.Equal(source.Length, scene.ExportAsCompressedPLY(exported));

            var data = new MemoryStream(exported.ToArray());
            Assert.True(CompressedPLYScene.IsPLYCompressedFile(data));
            // The reader's splat order is not relied on. The source X coordinates are 0, 1 and 2,
            // so sorting by X restores the source order.
            var read = Load(new CompressedPLYScene(), data).GetSplats().ToArray().OrderBy(s => s.Position.X).ToArray();

            Assert.Equal(source.Length, read.Length);
            for (int i = 0; i < source.Length; i++)
            {
                // Compressed PLY quantizes values, so only closeness is required. Positions must
                // be within 0.01, and scales within 1% of their own length; for splat 2, scale
                // (2.1, 1.2, 0.8) has length about 2.55, which allows about 0.025. Colour must
                // survive exactly.
                Assert.True(Vector3.Distance(source[i].Position, read[i].Position) < 0.01f);
                Assert.True(Vector3.Distance(source[i].Scale, read[i].Scale) < 0.01f * source[i].Scale.Length());
                Assert.Equal(source[i].PackedColor, read[i].PackedColor);
                // Packed rotation bytes may move by up to two steps; only X and Y are compared.
                Assert.InRange(read[i].PackedRotation.X - source[i].PackedRotation.X, -2, 2);
                Assert.InRange(read[i].PackedRotation.Y - source[i].PackedRotation.Y, -2, 2);
            }
        }

        [Fact]
        public void CompressedPLY_TwoBandSHIsReadPerSplat()
        {
            // Two splats with 24 SH bytes each: 8 R, then 8 G, then 8 B coefficients.
            string header = "ply\nformat binary_little_endian 1.0\nelement chunk 1\n" +
                string.Concat("min_x min_y min_z max_x max_y max_z min_scale_x min_scale_y min_scale_z max_scale_x max_scale_y max_scale_z".Split(' ').Select(p => $"property float {p}\n")) +
                "element vertex 2\n" +
                string.Concat("packed_position packed_rotation packed_scale packed_color".Split(' ').Select(p => $"property uint {p}\n")) +
                "element sh 2\n" +
                string.Concat(Enumerable.Range(0, 24).Select(i => $"property uchar f_rest_{i}\n")) +
                "end_header\n";
            byte[] sh = Enumerable.Range(1, 48).Select(i => (byte)i).ToArray();
            // The 48 zero bytes fill the chunk's twelve floats and the 32 fill the two vertices'
            // four uints each. The SH bytes follow, holding the values 1 to 48 so each coefficient
            // can be traced.
            var stream = new MemoryStream(Encoding.ASCII.GetBytes(header).Concat(new byte[48 + 32]).Concat(sh).ToArray());

            var scene = Load(new CompressedPLYScene(), stream);

            // 24 bytes per splat are 8 coefficients per colour channel, which the scene reports as
            // two bands.
            Assert.Equal(2u, scene.SceneSHBands);
            // The scene keeps 45 SH bytes per splat, 15 per channel. Two-band data fills the first
            // 8 of each channel's 15, and the test expects the remaining 7 to be zero.
            var expected = new byte[45];
            for (int c = 0; c < 3; c++)
            {
                // The second splat's bytes start at 24 in the SH block. Channel c is copied to 15
                // * c; for c = 1, the bytes holding 33 to 40 land at positions 15 to 22.
                Array.Copy(sh, 24 + (c * 8), expected, c * 15, 8);
            }

            // Bytes 45 to 89 are the second splat, so a reader that reused the first splat's
            // coefficients would fail here.
            Assert.Equal(expected, scene.GetSHData().Slice(45, 45).ToArray());
        }

        [Fact]
        public void PLY_AsciiVertexIsRead()
        {
            string text = "ply\nformat ascii 1.0\nelement vertex 1\n" +
                string.Concat("x y z f_dc_0 f_dc_1 f_dc_2 opacity scale_0 scale_1 scale_2 rot_0 rot_1 rot_2 rot_3".Split(' ').Select(p => $"property float {p}\n")) +
                "end_header\n1 2 3 1 0 0 0 0 0 0 1 0 0 0\n";
            var stream = new MemoryStream(Encoding.ASCII.GetBytes(text));

            // A plain PLY header must be rejected by the compressed probe and accepted by the
            // plain one. Load rewinds after both probes.
            Assert.False(CompressedPLYScene.IsPLYCompressedFile(stream));
            Assert.True(PLYScene.IsPLYFile(stream));
            Splat splat = Load(new PLYScene(), stream).GetSplats()[0];

            Assert.Equal(new Vector3(1, 2, 3), splat.Position);
            // Scales are stored as logarithms, so the zeros in the file give a scale of one on
            // every axis.
            Assert.Equal(Vector3.One, splat.Scale);
            // The expected bytes fit the usual mapping 0.5 + 0.2821 * f_dc, scaled to 255: f_dc 1
            // gives about 0.782, or 199, and f_dc 0 gives 128. Opacity 0 passes a sigmoid to 0.5,
            // also 128.
            Assert.Equal(new Evergine.Common.Graphics.Color(199, 128, 128, 128), splat.PackedColor);

            // The identity rotation's W of 1 packs to the top byte, not past it to 0 (-1).
            splat.UnpackRotation(out Quaternion rotation);
            // Bytes unpack as (b - 128) / 128, so 255 gives 127/128 and 128 gives the zero X, Y
            // and Z.
            Assert.Equal(new Quaternion(0, 0, 0, 127 / 128f), rotation);
        }

        [Fact]
        public void KSplat_UncompressedSectionIsRead()
        {
            // Layout: a 4096-byte file header, a 1024-byte header per section, then the section's
            // 44-byte splat records.
            byte[] file = new byte[4096 + 1024 + 44];
            file[1] = 1;
            BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(4), 1);
            BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(16), 1);
            foreach (int offset in new[] { 0, 4, 8, 12, 32 })
            {
                // Count, maximum, bucket size, bucket count and full bucket count of the section.
                BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(4096 + offset), 1);
            }

            // Ten floats make up the first 40 bytes of the record: position, scale, then a
            // rotation with 1 in the first slot.
            float[] values = { 1, 2, 3, 0.5f, 0.5f, 0.5f, 1, 0, 0, 0 };
            MemoryMarshal.AsBytes(values.AsSpan()).CopyTo(file.AsSpan(4096 + 1024));
            // The last four record bytes are the RGBA colour, read back unchanged.
            new byte[] { 10, 20, 30, 255 }.CopyTo(file, 4096 + 1024 + 40);

            var stream = new MemoryStream(file);
            Assert.True(KSplatScene.IsKSplatFile(stream));
            Splat splat = Load(new KSplatScene(), stream).GetSplats()[0];

            Assert.Equal(new Vector3(1, 2, 3), splat.Position);
            Assert.Equal(new Vector3(0.5f), splat.Scale);
            Assert.Equal(new Evergine.Common.Graphics.Color(10, 20, 30, 255), splat.PackedColor);
        }

        [Fact]
        public void KSplat_SplatOfASectionWithoutHarmonicsGetsZeroHarmonics()
        {
            // Two uncompressed sections of one splat: degree 0 (44 bytes), then degree 1 (44 + 9 floats).
            byte[] file = new byte[4096 + 2048 + 44 + 80];
            file[1] = 1;
            BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(4), 2);
            BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(16), 2);
            for (int section = 0; section < 2; section++)
            {
                foreach (int offset in new[] { 0, 4, 8, 12, 32 })
                {
                    BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(4096 + (section * 1024) + offset), 1);
                }
            }

            // Offset 40 of the second section header holds its harmonics degree; the first section
            // keeps 0 there.
            BinaryPrimitives.WriteUInt16LittleEndian(file.AsSpan(4096 + 1024 + 40), 1);

            Span<byte> sh = Load(new KSplatScene(), new MemoryStream(file)).GetSHData();

            // Zero is quantized as 128 in [-4, 4]; the first splat has no coefficient of its own.
            Assert.All(sh.Slice(0, 45).ToArray(), b => Assert.Equal(128, b));
        }

        [Fact]
        public void Spz_ZstdStreamsAreReadInSceneAxes()
        {
            // One splat at (1, 2, 3) in the file's axes, 12 fractional bits.
            byte[][] streams =
            {
                new byte[] { 0, 0x10, 0, 0, 0x20, 0, 0, 0x30, 0 },
                new byte[] { 200 },
                new byte[] { 128, 128, 128 },
                new byte[] { 160, 160, 160 },
                BitConverter.GetBytes(3u << 30),
            };
            // Each stream is compressed on its own, and the header table records both sizes.
            byte[][] compressed = streams.Select(s => new ZstdSharp.Compressor().Wrap(s).ToArray()).ToArray();

            var file = new MemoryStream();
            // The 32 fixed header bytes are followed by a 16-byte table entry per stream:
            // compressed length, then raw length, each as a 64-bit value.
            var header = new byte[32 + (16 * streams.Length)];
            BinaryPrimitives.WriteUInt32LittleEndian(header, 0x5053474E);
            BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(4), 4);
            BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(8), 1);
            // Fixed-point positions use 12 fractional bits here. The little-endian 24-bit value
            // 0x001000 is 4096, and 4096 / 4096 gives 1; the next two give 2 and 3.
            header[13] = 12;
            header[15] = (byte)streams.Length;
            // The value at offset 16 matches where the stream table is written, right after the
            // fixed header.
            BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(16), 32);
            for (int i = 0; i < streams.Length; i++)
            {
                BinaryPrimitives.WriteUInt64LittleEndian(header.AsSpan(32 + (i * 16)), (ulong)compressed[i].Length);
                BinaryPrimitives.WriteUInt64LittleEndian(header.AsSpan(40 + (i * 16)), (ulong)streams[i].Length);
            }

            file.Write(header, 0, header.Length);
            foreach (byte[] data in compressed)
            {
                file.Write(data, 0, data.Length);
            }

            Assert.True(SpzScene.IsSpzFile(file));
            Splat splat = Load(new SpzScene(), file).GetSplats()[0];

            // The scene negates Y and Z of the file's axes, so the stored (1, 2, 3) comes out as
            // (1, -2, -3).
            Assert.Equal(new Vector3(1, -2, -3), splat.Position);
            Assert.Equal(new Vector3(1), splat.Scale);
            Assert.Equal(200, splat.PackedColor.A);
        }

        [Fact]
        public void Sog_WebPImagesAreRead()
        {
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, leaveOpen: true))
            {
                // The codebook maps index i to (i - 100) / 100, so index 100 is 0 and 255 is 1.55.
                // Invariant culture keeps '.' as the decimal point so the JSON stays valid on any
                // machine.
                string codebook = string.Join(",", Enumerable.Range(0, 256).Select(i => ((i - 100) / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture)));
                AddEntry(archive, "meta.json", Encoding.UTF8.GetBytes(
                    "{\"version\":2,\"count\":1," +
                    "\"means\":{\"mins\":[0,0,0],\"maxs\":[1,1,1],\"files\":[\"means_l.webp\",\"means_u.webp\"]}," +
                    "\"scales\":{\"codebook\":[" + codebook + "],\"files\":[\"scales.webp\"]}," +
                    "\"quats\":{\"files\":[\"quats.webp\"]}," +
                    "\"sh0\":{\"codebook\":[" + codebook + "],\"files\":[\"sh0.webp\"]}}"));
                // Low and high images both hold 255 in red, so X is the full 16-bit range. Green
                // and blue are 0, so Y and Z are at their minimum of 0.
                AddEntry(archive, "means_l.webp", WebP(255, 0, 0, 255));
                AddEntry(archive, "means_u.webp", WebP(255, 0, 0, 255));
                // Index 100 decodes to 0 in the codebook. As a log scale that gives 1, and as a
                // colour coefficient it gives the mid value 128.
                AddEntry(archive, "scales.webp", WebP(100, 100, 100, 255));
                AddEntry(archive, "quats.webp", WebP(128, 128, 128, 255));
                // The sh0 pixel's alpha of 255 comes through as the splat's alpha.
                AddEntry(archive, "sh0.webp", WebP(100, 100, 100, 255));
            }

            Assert.True(SogScene.IsSogFile(zip));
            Splat splat = Load(new SogScene(), zip).GetSplats()[0];

            // Positions are stored as sign(x) * ln(1 + |x|): the full range 1 decodes to e - 1.
            Assert.Equal(MathF.E - 1, splat.Position.X, 3);
            Assert.Equal(0, splat.Position.Y, 3);
            Assert.Equal(Vector3.One, splat.Scale);
            Assert.Equal(new Evergine.Common.Graphics.Color(128, 128, 128, 255), splat.PackedColor);
        }

        [Fact]
        public void NativeSorter_OrdersByDepthAlongTheCameraDirection()
        {
            Vector3[] centers = { new Vector3(0, 0, 5), new Vector3(0, 0, 1), new Vector3(0, 0, 3) };
            var handle = GCHandle.Alloc(centers, GCHandleType.Pinned);
            var sorter = new GSplatNativeSorter();
            uint[] order = null;
            // The callback copies the order as it is reported, so the asserts see the result of
            // the last SetCamera.
            sorter.OrderUpdated += o => order = o.ToArray();
            try
            {
                // The sorter reads the centers from the pinned array by address and stride, which
                // is why the array is pinned for the whole test.
                sorter.Init(handle.AddrOfPinnedObject(), (uint)Marshal.SizeOf<Vector3>(), 3, 4);

                // Depths along +Z are 5, 1 and 3, so sorting them ascending gives indices 1, 2, 0.
                // Looking along -Z reverses this to 0, 2, 1. Only the first three entries are
                // compared.
                sorter.SetCamera(Matrix4x4.Identity, Vector3.Zero, Vector3.UnitZ, true);
                Assert.Equal(new uint[] { 1, 2, 0 }, order.Take(3));

                sorter.SetCamera(Matrix4x4.Identity, Vector3.Zero, -Vector3.UnitZ, true);
                Assert.Equal(new uint[] { 0, 2, 1 }, order.Take(3));
            }
            finally
            {
                // Destroy runs before Free because the sorter was given the pinned address.
                sorter.Destroy();
                handle.Free();
            }
        }

        /// <summary>
        /// Three splats with X = 0, 1, 2 (which the compressed PLY test sorts by), positive scales
        /// and distinct colours and rotations, each packed through PackRotation.
        /// </summary>
        private static Splat[] SourceSplats()
        {
            var splats = new Splat[3];
            for (int i = 0; i < splats.Length; i++)
            {
                splats[i].Position = new Vector3(i, 2 * i, -i);
                splats[i].Scale = new Vector3(0.1f + i, 0.2f + (0.5f * i), 0.3f + (0.25f * i));
                splats[i].PackedColor = new Evergine.Common.Graphics.Color(10 * i, 100, 200, 50 + i);
                var rotation = Quaternion.CreateFromAxisAngle(Vector3.Normalize(new Vector3(1, i, 2)), 0.5f + i);
                splats[i].PackRotation(ref rotation);
            }

            return splats;
        }

        /// <summary>
        /// Rewinds the stream, since probes and writers leave it elsewhere. Asserts that the load
        /// succeeds and returns the same scene, typed, for chaining.
        /// </summary>
        private static T Load<T>(T scene, Stream stream)
            where T : GSplatScene
        {
            stream.Position = 0;
            Assert.True(scene.LoadData(stream));
            return scene;
        }

        private static void AddEntry(ZipArchive archive, string name, byte[] data)
        {
            using var entry = archive.CreateEntry(name).Open();
            entry.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Encodes a 1×1 lossless WebP. Unpremultiplied alpha keeps the RGB bytes from being scaled
        /// by alpha, so the reader sees exactly the values given.
        /// </summary>
        private static byte[] WebP(byte r, byte g, byte b, byte a)
        {
            using var bitmap = new SKBitmap(new SKImageInfo(1, 1, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            bitmap.SetPixel(0, 0, new SKColor(r, g, b, a));
            using var data = bitmap.PeekPixels().Encode(new SKWebpEncoderOptions(SKWebpEncoderCompression.Lossless, 100));
            return data.ToArray();
        }

        /// <summary>
        /// Empty subclass, used only so the constructor can create an application.
        /// </summary>
        private class TestApplication : Application
        {
        }
    }
}
