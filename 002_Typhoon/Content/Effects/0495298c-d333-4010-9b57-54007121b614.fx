// Blank placeholder of the ReprojectDepth effect (Effects/Rendering/Compute/ReprojectDepth.tt.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer ParamsBuffer : register(b0)
{
    float4x4 ViewProj : packoffset(c0);
    uint2 ScreenSize : packoffset(c4.x);
    uint NumPixels : packoffset(c4.z);
    uint NumPoints : packoffset(c4.w);
    float Near : packoffset(c5.x);
    float Far : packoffset(c5.y);
    uint CurrentSelectionId : packoffset(c5.z);
    float3 MinLimitBox : packoffset(c6.x);
    float3 MaxLimitBox : packoffset(c7.x);
    uint NumCloudData : packoffset(c7.w);
    float SelectionSquaredRadius : packoffset(c8.x);
    float3 MinSelectionCube : packoffset(c8.y);
    float3 MaxSelectionCube : packoffset(c9.x);
    float3 SelectionSpherePos : packoffset(c10.x);
    float3 SelectionColor : packoffset(c11.x);
    float3 PreviewSelectionColor : packoffset(c12.x);
};
StructuredBuffer<uint> PrevFrameReprojectBuffer : register(t0);
StructuredBuffer<uint> PointBuffer0 : register(t1);
StructuredBuffer<uint> PointBuffer1 : register(t2);
StructuredBuffer<uint> PointBuffer2 : register(t3);
StructuredBuffer<uint> PointBuffer3 : register(t4);
StructuredBuffer<uint> PointBuffer4 : register(t5);
StructuredBuffer<uint> PointBuffer5 : register(t6);
StructuredBuffer<uint> PointBuffer6 : register(t7);
StructuredBuffer<uint> PointBuffer7 : register(t8);
StructuredBuffer<uint> PointBuffer8 : register(t9);
StructuredBuffer<uint> PointBuffer9 : register(t10);
StructuredBuffer<uint> ColorLabelBuffer : register(t11);
StructuredBuffer<uint> VisibilityLabelBuffer : register(t12);
StructuredBuffer<uint> CloudDataBuffer : register(t13);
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
