// Blank placeholder of the engine's standard effect (StandardMaterial decorator): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerDrawCall : register(b0)
{
    float4x4 World : packoffset(c0);
};
cbuffer PerCamera : register(b1)
{
    float4x4 ViewProj : packoffset(c0);
};
cbuffer Parameters : register(b2)
{
    float3 BaseColor : packoffset(c0.x);
    float Alpha : packoffset(c0.w);
    float Metallic : packoffset(c1.x);
    float Roughness : packoffset(c1.y);
    float Reflectance : packoffset(c1.z);
    float AlphaCutout : packoffset(c1.w);
    float ClearCoat : packoffset(c2.x);
    float ClearCoatRoughness : packoffset(c2.y);
    float2 UVOffset0 : packoffset(c2.z);
    float2 UVOffset1 : packoffset(c3.x);
    float2 TextureTiling : packoffset(c3.z);
    float3 EmissiveColor : packoffset(c4.x);
    float EmissiveCompensation : packoffset(c4.w);
    float TextureRotation : packoffset(c5.x);
};
Texture2D BaseColorTexture : register(t0);
Texture2D NormalTexture : register(t1);
Texture2D MetallicRoughnessTexture : register(t2);
Texture2D Texture3 : register(t3);
Texture2D OcclusionTexture : register(t4);
Texture2D EmissiveTexture : register(t5);
Texture2D ClearCoatNormalTexture : register(t6);
SamplerState BaseColorSampler : register(s0);
SamplerState NormalSampler : register(s1);
SamplerState MetallicRoughnessSampler : register(s2);
SamplerState Sampler3 : register(s3);
SamplerState OcclusionSampler : register(s4);
SamplerState EmissiveSampler : register(s5);
SamplerState ClearCoatNormalSampler : register(s6);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints VS=VS PS=PS]
struct VS_IN
{
    float4 Position : POSITION;
};
struct PS_IN
{
    float4 Position : SV_Position;
};
PS_IN VS(VS_IN input)
{
    PS_IN output = (PS_IN)0;
    output.Position = input.Position;
    return output;
}
float4 PS(PS_IN input) : SV_Target
{
    return float4(0, 0, 0, 0);
}
[End_Pass]
