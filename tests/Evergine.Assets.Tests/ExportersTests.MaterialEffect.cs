/*
 * Exports a material and a compiled effect, then reads each output package back with
 * AssetImportManager.ImportAssetSource and compares it with what was authored. Assets are
 * registered with AddAsset, gathered with ExtractContent and exported with the shared Context.
 * Each test expects exactly one exportable asset, which is why Single is used.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Assets.Exporters;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Xunit;

namespace Evergine.Assets.Tests
{
    /// <summary>
    /// Exports whose packages are read back by the material and effect importers.
    /// </summary>
    public partial class ExportersTests
    {
        [Fact]
        public async Task MaterialExportIsReadBackByTheFrameworkImporter()
        {
            // The effect ID is a fresh GUID and no effect asset is added for it. The check is only
            // that this ID passes through the export unchanged.
            var effectId = Guid.NewGuid();
            this.AddAsset(string.Empty, "Wood", new MaterialMetaFile
            {
                MaterialInfo = new MaterialInfoPart { EffectID = effectId, ActiveDirectives = new[] { "LIT", "NORMAL" } },
            });

            var item = this.ExtractContent().Assets.Single();
            var result = await item.Export(this.Context);

            var material = (MaterialSource)AssetImportManager.ImportAssetSource(result.OutputElement.FullPath, true);
            // The imported material keeps the ID of the content item it was exported from.
            Assert.Equal(item.Id, material.Id);
            Assert.Equal(effectId, material.MaterialInfo.EffectID);
            // Assert.Equal compares the two sequences element by element, so the order of the
            // directives must survive as well.
            Assert.Equal(new[] { "LIT", "NORMAL" }, material.MaterialInfo.ActiveDirectives);
        }

        [Fact]
        public async Task EffectCompiledForOpenGLHoldsItsSourceAndOneFilePerStage()
        {
            // A minimal effect: one resource layout that puts a World matrix in register b0, and
            // one pass named Default whose VS and PS entry points yield two shader stages.
            const string Source = @"[Begin_ResourceLayout]
cbuffer PerObject : register(b0)
{
    float4x4 World : packoffset(c0); [World]
};
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 10_0]
[Entrypoints VS=VS PS=PS]
struct VS_IN
{
    float4 Position : POSITION;
};

struct PS_IN
{
    float4 Position : SV_POSITION;
};

PS_IN VS(VS_IN input)
{
    PS_IN output;
    output.Position = mul(input.Position, World);
    return output;
}

float4 PS(PS_IN input) : SV_Target
{
    return float4(1, 1, 1, 1);
}
[End_Pass]
";
            var effect = new EffectMetaFile();
            effect.DefaultProfile.Compile = EffectProfileCompile.Yes;
            effect.DefaultProfile.GraphicsBackend = EffectProfileGraphicsBackend.OpenGL;
            // The first AddAsset argument is the parent path. This nests the source file under
            // Plain/Sources inside the Plain effect.
            this.AddAsset(string.Empty, "Plain", effect);
            this.AddAsset("Plain", "Sources", new DirectoryMetaFile());
            this.AddAsset("Plain/Sources", "Plain.fx", new FileMetaFile(new FileSource()), Source);

            var result = await this.ExtractContent().Assets.Single().Export(this.Context);

            // The exception text becomes the failure message, so a failed compile shows its cause.
            Assert.True(result.Succeded, result.Exception?.ToString());
            var exported = (EffectSource)AssetImportManager.ImportAssetSource(result.OutputElement.FullPath, true);
            Assert.Equal(EffectInfoPart.EffectExportTypes.Compiled, exported.EffectInfo.EffectType);
            Assert.Equal("Default", exported.EffectInfo.PrecompiledPasses.Single().PassName);
            // The first file must be the source itself. The remaining files hold one per stage,
            // told apart by extension: Vertex, then Pixel, matching the VS and PS entry points.
            var names = exported.FileDataArray.Select(f => f.FileName).ToArray();
            Assert.Equal("Plain.fx", names[0]);
            Assert.Equal(new[] { "Vertex", "Pixel" }, names.Skip(1).Select(n => Path.GetExtension(n).TrimStart('.')));
        }
    }
}
