// Blank placeholder of the GSplatEffect effect (Evergine.GaussianSplatting Effects/GSplatEffect.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerObject : register(b0)
{
    float4x4 Matrix_model : packoffset(c0);
};
cbuffer Matrices : register(b1)
{
    float4x4 CamView : packoffset(c0);
    float4x4 CamProjection : packoffset(c4);
    float3 View_position : packoffset(c8.x);
    float FarPlane : packoffset(c8.w);
    float NearPlane : packoffset(c9.x);
};
cbuffer ViewportParams : register(b2)
{
    float2 Viewport : packoffset(c0.x);
    uint2 Tex_params : packoffset(c0.z);
    uint2 Cursor : packoffset(c1.x);
    float AlphaThreshold : packoffset(c1.z);
    float3 SelectionColor : packoffset(c2.x);
    uint CurrentSelectionID : packoffset(c2.w);
    float3 PreviewSelectionColor : packoffset(c3.x);
};
Texture2D SplatColor : register(t0);
Texture2D TransformA : register(t1);
Texture2D TransformB : register(t2);
Texture2D SplatOrder : register(t3);
Texture2D SplatSH : register(t4);
Texture2D SelectionTexture : register(t5);
StructuredBuffer<float4> SplatViewData : register(t6);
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
