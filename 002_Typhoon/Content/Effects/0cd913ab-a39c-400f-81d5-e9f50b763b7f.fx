// Blank placeholder of the GSplatPointEffect effect (Effects/GSplatPointEffect.cs and the splat library's decorator of the same id): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerObject : register(b0)
{
    float4x4 WorldViewProjection : packoffset(c0);
};
cbuffer Properties : register(b1)
{
    float3 Color : packoffset(c0.x);
    float PointSize : packoffset(c0.w);
    uint2 Tex_params : packoffset(c1.x);
};
Texture2D TransformA : register(t0);
Texture2D<uint> SelectionTexture : register(t1);
StructuredBuffer<uint4> SplatData : register(t2);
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
