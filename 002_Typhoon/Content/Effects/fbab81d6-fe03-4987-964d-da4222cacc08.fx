// Blank placeholder of the ComputeDepth effect (Effects/Rendering/Compute/ComputeDepth.tt.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer ParamsBuffer : register(b0)
{
    float4x4 WorldViewProj : packoffset(c0);
    uint2 ScreenSize : packoffset(c4.x);
    uint NumPoints : packoffset(c4.z);
    uint Offset : packoffset(c4.w);
    uint BufferOffset : packoffset(c5.x);
    float Near : packoffset(c5.y);
    float Far : packoffset(c5.z);
    float3 MinLimitBox : packoffset(c6.x);
    float3 MaxLimitBox : packoffset(c7.x);
    uint CurrentSelectionId : packoffset(c7.w);
    float4x4 WorldMatrix : packoffset(c8);
    float SelectionSquaredRadius : packoffset(c12.x);
    float3 MinSelectionCube : packoffset(c12.y);
    float3 MaxSelectionCube : packoffset(c13.x);
    float3 SelectionSpherePos : packoffset(c14.x);
    float3 SelectionColor : packoffset(c15.x);
    float3 PreviewSelectionColor : packoffset(c16.x);
};
StructuredBuffer<uint> PointBuffer : register(t0);
StructuredBuffer<uint> ColorLabelBuffer : register(t1);
StructuredBuffer<uint> VisibilityLabelBuffer : register(t2);
RWStructuredBuffer<uint> DepthBuffer : register(u0);
RWStructuredBuffer<uint> CurrentFrameReprojectBuffer : register(u1);
RWStructuredBuffer<uint> RGBuffer : register(u2);
RWStructuredBuffer<uint> BSBuffer : register(u3);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints CS=CS]
[numthreads(1, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
}
[End_Pass]
