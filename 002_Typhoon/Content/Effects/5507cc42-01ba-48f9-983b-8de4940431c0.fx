// Blank placeholder of the PointCloudEffect effect (Effects/PointCloudEffect.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerDrawCall : register(b0)
{
    float4x4 WorldViewProj : packoffset(c0);
};
cbuffer PerCamera : register(b1)
{
    float3 CameraUp : packoffset(c1.x);
    float3 CameraRight : packoffset(c2.x);
    float3 CameraPosition : packoffset(c3.x);
};
cbuffer Parameters : register(b2)
{
    float PointSpriteSize : packoffset(c0.x);
};
StructuredBuffer<uint> PointsBuffer : register(t0);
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
