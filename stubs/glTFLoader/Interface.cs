// Working replacement: loads glTF 2.0 documents (.gltf JSON or .glb binary container) and their buffers and images.
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using glTFLoader.Schema;

namespace glTFLoader
{
    public static class Interface
    {
        private const uint GlbMagic = 0x46546C67; // "glTF"
        private const uint ChunkJson = 0x4E4F534A; // "JSON"
        private const uint ChunkBin = 0x004E4942; // "BIN\0"

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new MimeTypeConverter(), new JsonStringEnumConverter() },
        };

        /// <summary>
        /// Reads a glTF document from the stream's current position, either .gltf JSON or a .glb
        /// container (its JSON chunk).
        /// </summary>
        public static Gltf LoadModel(Stream stream)
        {
            byte[] data;
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }

            int offset = 0;
            int length = data.Length;
            if (length >= 12 && BitConverter.ToUInt32(data, 0) == GlbMagic)
            {
                // 12-byte header (magic, version, total length), then the JSON chunk.
                length = (int)BitConverter.ToUInt32(data, 12);
                if (BitConverter.ToUInt32(data, 16) != ChunkJson)
                {
                    throw new InvalidDataException("glb: the first chunk is not JSON");
                }

                offset = 20;
            }
            else if (length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
            {
                offset = 3;
                length -= 3;
            }

            return JsonSerializer.Deserialize<Gltf>(new ReadOnlySpan<byte>(data, offset, length), Options);
        }

        /// <summary>
        /// Reads the BIN chunk of a .glb container from the stream's current position.
        /// </summary>
        public static byte[] LoadBinaryBuffer(Stream stream)
        {
            var reader = new BinaryReader(stream);
            if (reader.ReadUInt32() != GlbMagic)
            {
                throw new InvalidDataException("glb: bad magic");
            }

            reader.ReadUInt32(); // version
            uint totalLength = reader.ReadUInt32();
            uint read = 12;
            while (read + 8 <= totalLength)
            {
                int chunkLength = (int)reader.ReadUInt32();
                uint chunkType = reader.ReadUInt32();
                if (chunkType == ChunkBin)
                {
                    return reader.ReadBytes(chunkLength);
                }

                stream.Seek(chunkLength, SeekOrigin.Current);
                read += 8 + (uint)chunkLength;
            }

            throw new InvalidDataException("glb: no BIN chunk");
        }

        /// <summary>
        /// Loads the bytes of buffer <paramref name="bufferIndex"/>: a data URI, a file relative to
        /// <paramref name="gltfFilePath"/>, or (no URI) the BIN chunk of the .glb file at that path.
        /// </summary>
        public static byte[] LoadBinaryBuffer(Gltf model, int bufferIndex, string gltfFilePath)
        {
            string uri = model.Buffers[bufferIndex].Uri;
            if (uri == null)
            {
                using (var stream = File.OpenRead(gltfFilePath))
                {
                    return LoadBinaryBuffer(stream);
                }
            }

            return LoadUri(uri, gltfFilePath);
        }

        /// <summary>
        /// Opens image <paramref name="imageIndex"/>: its buffer view bytes, its data URI, or its
        /// file relative to <paramref name="gltfFilePath"/>.
        /// </summary>
        public static Stream OpenImageFile(Gltf model, int imageIndex, string gltfFilePath)
        {
            var image = model.Images[imageIndex];
            if (image.BufferView.HasValue)
            {
                var view = model.BufferViews[image.BufferView.Value];
                byte[] buffer = LoadBinaryBuffer(model, view.Buffer, gltfFilePath);
                return new MemoryStream(buffer, view.ByteOffset, view.ByteLength, false);
            }

            if (image.Uri.StartsWith("data:", StringComparison.Ordinal))
            {
                return new MemoryStream(LoadUri(image.Uri, gltfFilePath), false);
            }

            return File.OpenRead(ResolvePath(image.Uri, gltfFilePath));
        }

        private static byte[] LoadUri(string uri, string gltfFilePath)
        {
            if (uri.StartsWith("data:", StringComparison.Ordinal))
            {
                // data:[<mime>][;base64],<data>
                int comma = uri.IndexOf(',');
                string payload = uri.Substring(comma + 1);
                return uri.LastIndexOf(";base64", comma, StringComparison.Ordinal) >= 0
                    ? Convert.FromBase64String(payload)
                    : Encoding.UTF8.GetBytes(Uri.UnescapeDataString(payload));
            }

            return File.ReadAllBytes(ResolvePath(uri, gltfFilePath));
        }

        private static string ResolvePath(string uri, string gltfFilePath)
        {
            return Path.Combine(Path.GetDirectoryName(gltfFilePath) ?? string.Empty, Uri.UnescapeDataString(uri));
        }

        /// <summary>
        /// Reads "image/png" style mime types into <see cref="Image.MimeTypeEnum"/>.
        /// </summary>
        private sealed class MimeTypeConverter : JsonConverter<Image.MimeTypeEnum>
        {
            public override Image.MimeTypeEnum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                return (Image.MimeTypeEnum)Enum.Parse(typeof(Image.MimeTypeEnum), reader.GetString().Replace('/', '_'), true);
            }

            public override void Write(Utf8JsonWriter writer, Image.MimeTypeEnum value, JsonSerializerOptions options)
            {
                writer.WriteStringValue(value.ToString().Replace('_', '/'));
            }
        }
    }
}
