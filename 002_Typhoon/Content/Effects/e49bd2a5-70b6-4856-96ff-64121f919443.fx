// Blank placeholder of the MouseOnPointCloud effect (Effects/Selection/MouseOnPointCloud.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer ParamsBuffer : register(b0)
{
    uint2 Pixel : packoffset(c0.x);
    uint2 OffsetPixel : packoffset(c0.z);
    uint2 WindowSize : packoffset(c1.x);
    uint DistanceMultiplier : packoffset(c1.z);
    uint NumYThreads : packoffset(c1.w);
    float3 PreviousPos : packoffset(c2.x);
};
StructuredBuffer<uint> CurrentFrameReprojectBuffer : register(t0);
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
RWStructuredBuffer<uint> Output : register(u0);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints CS=CS]
[numthreads(1, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
}
[End_Pass]
