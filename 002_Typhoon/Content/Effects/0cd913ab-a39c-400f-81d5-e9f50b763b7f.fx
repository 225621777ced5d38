// Blank placeholder of the GSplatPointEffect effect (Effects/GSplatPointEffect.cs): its resource layout is the one the decorator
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
StructuredBuffer<uint> TransformA : register(t0);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints VS=VS PS=PS]
float4 VS(float4 position : POSITION) : SV_Position
{
    return position;
}
float4 PS(float4 position : SV_Position) : SV_Target
{
    return float4(0, 0, 0, 0);
}
[End_Pass]
