/*
 * Checks framework asset parts and importers on data built in memory, with no files. The cases are
 * a texture header with its parts written by BinaryWriter and imported by file extension, entity
 * YAML naming an unknown component type, an effect info part written and read back, and a scene
 * text with LF line breaks. Each test builds its input, runs one read path and compares the fields
 * that come back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Assets.AssetSources.Entities;
using Evergine.Framework.Assets.Serialization;
using Evergine.Common.Serialization;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Mathematics;
using Xunit;

namespace Evergine.Framework.Tests
{
    /// <summary>
    /// Framework side: binary asset parts written and read back.
    /// </summary>
    public class AssetPartsTests
    {
        [Fact]
        public void TextureAssetImportsThroughItsImporter()
        {
            // A 2 x 1 texture in R8G8B8A8 takes 2 * 1 * 4 = 8 bytes, matching the eight pixel
            // bytes and the length of 8 stored in the data part.
            var info = new TextureInfoPart
            {
                Id = Guid.NewGuid(),
                Description = new TextureDescription { Type = TextureType.Texture2D, Width = 2, Height = 1, Depth = 1, ArraySize = 1, MipLevels = 1, Format = PixelFormat.R8G8B8A8_UNorm },
                SamplerID = Guid.NewGuid(),
                DataFormat = TextureInfoPart.Format.bitmap,
            };
            var pixels = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            // Both two-dimensional arrays are 1 x 1, holding one pixel block and its byte length
            // side by side at [0, 0].
            var data = new TextureDataPart { Id = Guid.NewGuid(), PixelDataArray = new byte[,][] { { pixels } }, PixelDataLengths = new int[,] { { 8 } } };
            var header = new AssetHeader(Guid.NewGuid());
            // UpdateParts records the parts in the header. PartTypes is later expected to list
            // their full type names in this same order.
            header.UpdateParts(new List<AssetPart> { info, data });

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The header is written first, then the parts in the order given to UpdateParts, which
            // is the sequence the importer reads them in.
            header.Write(writer);
            info.Write(writer);
            data.Write(writer);
            // Rewinds the stream; without this the importer would start reading at its end.
            stream.Position = 0;

            // Only the texture file extension at the end of the name matters for choosing
            // EvergineTextureImporter. The importData flag is set so that TextureData gets filled.
            var source = Assert.IsType<TextureSource>(AssetImportManager.ImportAssetSource(new AssetStream("Textures/tex" + EvergineAssetFileExtensions.TextureFileExtension, stream), importData: true));

            Assert.IsType<EvergineTextureImporter>(source.Importer);
            Assert.Equal(header.Id, source.Id);
            Assert.Equal(new[] { typeof(TextureInfoPart).FullName, typeof(TextureDataPart).FullName }, source.Header.PartTypes);
            Assert.Equal(info.SamplerID, source.TextureInfo.SamplerID);
            Assert.Equal(PixelFormat.R8G8B8A8_UNorm, source.TextureInfo.Description.Format);
            Assert.Equal(8, source.TextureData.PixelDataLengths[0, 0]);
            // The range compares only the first eight bytes, so the array read back may be longer
            // than what was written.
            Assert.Equal(pixels, source.TextureData.PixelDataArray[0, 0][..8]);
        }

        [Fact]
        public void ComponentOfUnknownTypeIsKeptAsErrorComponent()
        {
            // The first component names a type that does not resolve, while the second is a valid
            // Transform3D.
            const string Yaml = @"!Evergine.Framework.Assets.AssetSources.Entities.EntityItemModel,Evergine.Framework
Name: A
Components:
  - !Evergine.Framework.Graphics.Missing3D,Evergine.Framework
    LocalPosition:
      X: 1.0
      Y: 2.0
  - !Evergine.Framework.Graphics.Transform3D,Evergine.Framework
    IsEnabled: false
Children: []
";
            var serializer = SerializerYaml.GetSerializer<EntityItemModel>();
            var item = (EntityItemModel)serializer.Deserialize(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Yaml)));

            // The unknown entry survives as an ErrorComponent holding its original tag in OldType.
            // Its properties are kept as nested dictionaries of strings, so Y stays the text
            // "2.0".
            var error = Assert.IsType<ErrorComponent>(item.Components[0]);
            Assert.Equal("!Evergine.Framework.Graphics.Missing3D,Evergine.Framework", error.OldType);
            Assert.Equal("2.0", ((Dictionary<string, object>)error.Properties["LocalPosition"])["Y"]);
            // The component after the unknown one still deserializes, so one bad entry does not
            // stop the list.
            Assert.False(Assert.IsType<Graphics.Transform3D>(item.Components[1]).IsEnabled);
        }

        [Fact]
        public void CompiledEffectInfoPartRoundTripsItsResourceLayout()
        {
            // The body lines carry bracketed attributes: a Default of four values and a [Time]
            // semantic. The read buffer is expected to give default (1, 0.5, 0, 1) and update
            // policy PerFrame.
            var cbuffer = new ConstantBufferInfo(
                "Parameters",
                "0",
                string.Empty,
                "float4 Tint : packoffset(c0); [Default(1, 0.5, 0, 1)]\n float Time : packoffset(c1.y); [Time]\n",
                new List<StructInfo>());
            var part = new EffectInfoPart
            {
                Id = Guid.NewGuid(),
                ShaderLanguage = GraphicsBackend.DirectX11,
                EffectType = EffectInfoPart.EffectExportTypes.Compiled,
                FileCount = 2,
                DirectivesGroups = new[] { new DirectivesGroup("Lighting", new[] { "LIT", "UNLIT_OFF" }) },
                PrecompiledResourceLayoutInfo = new GraphicsResourceInfo[]
                {
                    cbuffer,
                    new TextureInfo("ShadowMap", "Texture2DArray", "0", string.Empty, "DirectionalShadowMap1"),
                    new SamplerInfo("Sampler", "0", string.Empty),
                    new StructuredBufferInfo("Lights", "LightStruct", "1", string.Empty),
                    new UnorderedAccessBufferInfo("RWTexture2D", "Output", "float4", "0", string.Empty, "Output(Input, 0.5)"),
                },
            };

            var stream = new MemoryStream();
            part.Write(new BinaryWriter(stream));
            stream.Position = 0;
            var read = EffectInfoPart.Read(new BinaryReader(stream));

            // Read must consume exactly the bytes Write produced, so the two agree on the layout
            // with nothing left over.
            Assert.Equal(stream.Length, stream.Position);
            Assert.Equal(part.Id, read.Id);
            Assert.Equal(EffectInfoPart.EffectExportTypes.Compiled, read.EffectType);
            Assert.Equal(new[] { "LIT", "UNLIT_OFF" }, read.DirectivesGroups[0].Directives);
            Assert.Empty(read.PrecompiledPasses);
            Assert.Equal(part.PrecompiledResourceLayoutInfo.Length, read.PrecompiledResourceLayoutInfo.Length);
            for (int i = 0; i < part.PrecompiledResourceLayoutInfo.Length; i++)
            {
                // Uses the == operator of GraphicsResourceInfo, with the resource name as the
                // message to identify which entry differs.
                Assert.True(part.PrecompiledResourceLayoutInfo[i] == read.PrecompiledResourceLayoutInfo[i], part.PrecompiledResourceLayoutInfo[i].Name);
            }

            var readBuffer = (ConstantBufferInfo)read.PrecompiledResourceLayoutInfo[0];
            Assert.Equal(new Vector4(1, 0.5f, 0, 1), readBuffer.Parameters[0].DefaultValue);
            Assert.Equal(UpdatePolicy.PerFrame, readBuffer.UpdatePolicy);
            var output = (UnorderedAccessBufferInfo)read.PrecompiledResourceLayoutInfo[4];
            // The "RWTexture2D" kind makes IsTexture true. The trailing "Output(Input, 0.5)" is
            // expected to yield ReferencedInput "Input" and ScaleFactor 0.5.
            Assert.True(output.IsTexture());
            Assert.Equal("Input", output.ReferencedInput);
            Assert.Equal(0.5f, output.ScaleFactor);
        }

        [Fact]
        public void SceneFileWithUnixLineBreaksImportsItsItems()
        {
            var id = Guid.NewGuid();
            // Line breaks are bare \n with no \r.
            var text = $"Id: {id}\nItems:\n  - !Evergine.Framework.Assets.AssetSources.Entities.EntityItemModel,Evergine.Framework\n    Name: Camera\n    Components: []\n    Children: []\n";
            var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));

            // The scene file extension picks the scene importer.
            var source = Assert.IsType<SceneSource>(AssetImportManager.ImportAssetSource(new AssetStream("main" + EvergineAssetFileExtensions.SceneFileExtension, stream), importData: true));

            Assert.Equal(id, source.Id);
            Assert.Equal("Camera", Assert.IsType<EntityItemModel>(Assert.Single(source.SceneData.Items)).Name);
        }
    }
}
