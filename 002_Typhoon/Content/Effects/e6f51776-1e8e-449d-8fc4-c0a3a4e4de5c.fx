// Blank placeholder of the engine's MSDF text effect (SDFText decorator): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerDrawCall : register(b0)
{
    float4x4 World : packoffset(c0);
};
cbuffer PerCamera : register(b1)
{
    float4x4 ViewProj : packoffset(c0);
    float4x4 MultiviewViewProj[6] : packoffset(c4);
    float4 MultiviewEyePosition[6] : packoffset(c28);
    int EyeCount : packoffset(c34.x);
};
cbuffer Parameters : register(b2)
{
    float4 ForegroundColor : packoffset(c0.x);
    float2 TextureSize : packoffset(c1.x);
    float PxRange : packoffset(c1.z);
    float Thickness : packoffset(c1.w);
};
Texture2D GlyphTexture : register(t0);
SamplerState GlyphSampler : register(s0);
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
