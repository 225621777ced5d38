using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Mathematics;
using Xunit;

namespace Evergine.Framework.Tests
{
    /// <summary>
    /// Effects: the shader analyzer reads an effect source.
    /// </summary>
    public class EffectsTests
    {
        private const string Source = @"
[Begin_ResourceLayout]
[Directives:Lighting LIT_OFF LIT]
cbuffer PerDrawCall : register(b0)
{
    float4x4 WorldViewProj : packoffset(c0); [WorldViewProjection]
};
cbuffer Parameters : register(b1)
{
    float3 Color : packoffset(c0); [Default(1, 0.5, 0)]
    float Intensity : packoffset(c0.w);
};
Texture2D DiffuseTexture : register(t0);
SamplerState DiffuseSampler : register(s0);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 10_0]
[Entrypoints VS=VertexFunction PS=PixelFunction]

struct VS_OUT
{
    float4 Position : SV_Position;
};

VS_OUT VertexFunction(float4 position : POSITION)
{
    VS_OUT output;
    output.Position = mul(position, WorldViewProj);
    return output;
}

float4 PixelFunction(VS_OUT input) : SV_Target
{
#if LIT
    return DiffuseTexture.Sample(DiffuseSampler, input.Position.xy) * Intensity;
#else
    return float4(Color, 1);
#endif
}
[End_Pass]
";

        [Fact]
        public void AnalyzerReadsTheParametersOfAnEffectSource()
        {
            var analyzer = new ShaderAnalyzer();
            var result = analyzer.ReadSource(Source);

            Assert.True(result.Code == Codes.Ok, result.Message);
            Assert.Equal(new[] { "Default" }, analyzer.PassesNames);
            var layout = analyzer.ResourceLayoutInfo;
            var perDraw = (ConstantBufferInfo)layout[0];
            var parameters = (ConstantBufferInfo)layout[1];

            Assert.Equal(UpdatePolicy.PerDrawCall, perDraw.UpdatePolicy);
            Assert.Equal(64u, perDraw.Size);
            Assert.Equal(ParameterInfo.ParameterSemantic.WorldViewProjection, perDraw.Parameters[0].Semantic);
            Assert.Equal(typeof(Matrix4x4), perDraw.Parameters[0].Type);

            Assert.Equal(UpdatePolicy.None, parameters.UpdatePolicy);
            Assert.Equal(1, parameters.Slot);
            Assert.Equal(16u, parameters.Size);
            Assert.Equal(new[] { "Color", "Intensity" }, parameters.Parameters.Select(p => p.Name));
            Assert.Equal(new[] { 0, 12 }, parameters.Parameters.Select(p => p.Offset));
            Assert.Equal(new Vector3(1, 0.5f, 0), parameters.Parameters[0].DefaultValue);
            Assert.Equal("DiffuseTexture", Assert.IsType<TextureInfo>(layout[2]).Name);
            Assert.Equal("DiffuseSampler", Assert.IsType<SamplerInfo>(layout[3]).Name);

            // With LIT on, only the pixel stage reads the texture, and it reads Intensity but not
            // Color.
            var lit = analyzer.Preprocess("Default", new[] { "LIT" });
            var parametersUsage = (ConstantBufferUsage)lit.ResourceLayoutUsage[1];
            Assert.Equal(ShaderStages.Pixel, lit.ResourceLayoutUsage[2].Stages);
            Assert.Equal(new[] { false, true }, parametersUsage.Parameters.Select(p => p.IsUsed));
        }

        [Fact]
        public void ConstantBuffersWithGapsInTheirSlotsAreRejected()
        {
            var analyzer = new ShaderAnalyzer();
            var result = analyzer.ReadSource(Source.Replace("register(b1)", "register(b2)"));

            Assert.Equal(Codes.Error, result.Code);
            Assert.Contains("consecutives slots", result.Message);
        }

        [Fact]
        public void LibrariesThatShareADependencyArePreprocessed()
        {
            // The effect includes A, which includes B and D; B includes D as well.
            var libraries = new Dictionary<Guid, ShaderAnalyzer>();
            ShaderAnalyzer Read(string source)
            {
                var analyzer = new ShaderAnalyzer { ExternalLibraryResolver = l => (libraries[l.Guid].LibrarySection, libraries[l.Guid].Includes) };
                Assert.True(analyzer.ReadSource(source).Code == Codes.Ok);
                return analyzer;
            }

            const string A = "00000000-0000-0000-0000-00000000000a", B = "00000000-0000-0000-0000-00000000000b", D = "00000000-0000-0000-0000-00000000000d";
            libraries[Guid.Parse(D)] = Read("[Begin_Library]\nfloat Shared() { return 1; }\n[End_Library]");
            libraries[Guid.Parse(B)] = Read($"[Include_Library B_D {D}]\n[Begin_Library]\nfloat FromB() {{ return Shared(); }}\n[End_Library]");
            libraries[Guid.Parse(A)] = Read($"[Include_Library A_B {B}]\n[Include_Library A_D {D}]\n[Begin_Library]\nfloat FromA() {{ return FromB(); }}\n[End_Library]");

            var shader = Read($"[Include_Library A {A}]\n" + Source).Preprocess("Default", new[] { "LIT" });

            Assert.Contains("float FromA()", shader.ShaderCode);
            Assert.Contains("float Shared()", shader.ShaderCode);
        }
    }
}
