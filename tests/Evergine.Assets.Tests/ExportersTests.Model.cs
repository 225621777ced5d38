/*
 * Builds a textured unit quad as glTF text with an embedded base64 buffer, imports it, exports it
 * through a ModelMetaFile and reads the exported model back. The glTF has positions, normals and
 * UVs but no TANGENT attribute, so the tangent stream that is checked must come from the export.
 * Because U runs along +X, each tangent must be (1, 0, 0) with handedness 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evergine.Common.Graphics;
using Evergine.Assets.Exporters;
using Evergine.Framework.Assets;
using Xunit;

namespace Evergine.Assets.Tests
{
    /// <summary>
    /// A glTF model exported through its meta file and read back by the model importer.
    /// </summary>
    public partial class ExportersTests
    {
        [Fact]
        public async Task GltfModelExportAddsTangentsAlongTheTextureU()
        {
            var gltf = Path.Combine(this.content.FullPath, "Quad.gltf");
            File.WriteAllText(gltf, QuadGltf());
            this.AddAsset(string.Empty, "Quad.gltf", new ModelMetaFile((ModelSource)AssetImportManager.ImportAssetSource(gltf)));

            var item = this.ExtractContent().Assets.Single();
            var result = await item.Export(this.Context);

            Assert.True(result.Succeded, result.Exception?.ToString());
            var model = (ModelSource)AssetImportManager.ImportAssetSource(result.OutputElement.FullPath, true);
            var primitive = model.Meshes.Single().MeshPrimitives.Single();
            // Tangents are expected to be the last vertex buffer, holding a single layout element.
            var tangents = primitive.VertexBuffers.Last();
            Assert.Equal(ElementSemanticType.Tangent, tangents.LayoutDescription.Elements.Single().Semantic);
            var view = model.ModelInfo.BufferViews[tangents.BufferViewIndex];
            var buffer = model.Buffers.Single(b => b.Id == view.BufferId);
            // Four vertices with a four-float tangent each give 16 floats.
            var values = new float[16];
            // Copies 16 consecutive floats from the view's offset in the buffer's unmanaged
            // memory, so the four tangents are read as if tightly packed.
            Marshal.Copy(buffer.DataPtr + view.BufferOffset, values, 0, 16);
            // Each vertex gets (1, 0, 0) with w = 1. The tangent follows +X, where U grows, and
            // the bitangent N × T = (0, 0, 1) × (1, 0, 0) = (0, 1, 0) runs along +Y with V.
            Assert.Equal(new float[] { 1, 0, 0, 1, 1, 0, 0, 1, 1, 0, 0, 1, 1, 0, 0, 1 }, values);
        }

        /// <summary>
        /// A unit quad in the XY plane facing +Z, with U along +X and V along +Y.
        /// </summary>
        private static string QuadGltf()
        {
            var data = new MemoryStream();
            var writer = new BinaryWriter(data);
            // Corners (0,0), (1,0), (1,1) and (0,1) at z = 0 give 12 floats, which fill bytes 0 to
            // 47.
            foreach (var f in new float[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0 })
            {
                writer.Write(f);
            }

            // Four normals of (0, 0, 1) fill the next 48 bytes, starting at offset 48.
            for (int i = 0; i < 4; i++)
            {
                writer.Write(0f);
                writer.Write(0f);
                writer.Write(1f);
            }

            // Each UV equals its corner's x and y, so U follows +X and V follows +Y. These 8
            // floats take 32 bytes from offset 96.
            foreach (var f in new float[] { 0, 0, 1, 0, 1, 1, 0, 1 })
            {
                writer.Write(f);
            }

            // Triangles (0,1,2) and (0,2,3) wind counter-clockwise seen from +Z. The six ushorts
            // take 12 bytes from offset 128, for 140 bytes in all.
            foreach (ushort index in new ushort[] { 0, 1, 2, 0, 2, 3 })
            {
                writer.Write(index);
            }

            // Flushes the writer so every value is in the stream before ToArray copies it.
            writer.Flush();
            var base64 = Convert.ToBase64String(data.ToArray());
            // Doubled braces and quotes are escapes in the interpolated verbatim string. The
            // buffer view offsets and lengths follow the write order above, and componentType 5126
            // is FLOAT while 5123 is UNSIGNED_SHORT.
            return $@"{{
  ""asset"": {{ ""version"": ""2.0"" }},
  ""scene"": 0,
  ""scenes"": [ {{ ""nodes"": [ 0 ] }} ],
  ""nodes"": [ {{ ""name"": ""Quad"", ""mesh"": 0 }} ],
  ""meshes"": [ {{ ""name"": ""Quad"", ""primitives"": [ {{ ""attributes"": {{ ""POSITION"": 0, ""NORMAL"": 1, ""TEXCOORD_0"": 2 }}, ""indices"": 3 }} ] }} ],
  ""buffers"": [ {{ ""byteLength"": {data.Length}, ""uri"": ""data:application/octet-stream;base64,{base64}"" }} ],
  ""bufferViews"": [
    {{ ""buffer"": 0, ""byteOffset"": 0, ""byteLength"": 48 }},
    {{ ""buffer"": 0, ""byteOffset"": 48, ""byteLength"": 48 }},
    {{ ""buffer"": 0, ""byteOffset"": 96, ""byteLength"": 32 }},
    {{ ""buffer"": 0, ""byteOffset"": 128, ""byteLength"": 12 }}
  ],
  ""accessors"": [
    {{ ""bufferView"": 0, ""componentType"": 5126, ""count"": 4, ""type"": ""VEC3"", ""min"": [ 0, 0, 0 ], ""max"": [ 1, 1, 0 ] }},
    {{ ""bufferView"": 1, ""componentType"": 5126, ""count"": 4, ""type"": ""VEC3"" }},
    {{ ""bufferView"": 2, ""componentType"": 5126, ""count"": 4, ""type"": ""VEC2"" }},
    {{ ""bufferView"": 3, ""componentType"": 5123, ""count"": 6, ""type"": ""SCALAR"" }}
  ]
}}";
        }
    }
}
