// Blank placeholder of the SelectPoints effect (Effects/Selection/SelectPoints.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerDrawCall : register(b0)
{
    float4x4 WorldMatrix : packoffset(c0);
};
cbuffer ParamsBuffer : register(b1)
{
    float3 Pos : packoffset(c0.x);
    float SquaredRadius : packoffset(c0.w);
    float2 MinPixel : packoffset(c1.x);
    float2 MaxPixel : packoffset(c1.z);
    uint NumPoints : packoffset(c2.x);
    uint2 WindowSize : packoffset(c2.y);
    uint Offset : packoffset(c2.w);
    uint SelectLabel : packoffset(c3.x);
    uint SelectionId : packoffset(c3.y);
    uint CurrentDeletionId : packoffset(c3.z);
    float3 MinPoint : packoffset(c4.x);
    float3 MaxPoint : packoffset(c5.x);
};
RWStructuredBuffer<uint> PointBuffer0 : register(u0);
RWStructuredBuffer<uint> PointBuffer1 : register(u1);
RWStructuredBuffer<uint> PointBuffer2 : register(u2);
RWStructuredBuffer<uint> PointBuffer3 : register(u3);
RWStructuredBuffer<uint> PointBuffer4 : register(u4);
RWStructuredBuffer<uint> PointBuffer5 : register(u5);
RWStructuredBuffer<uint> PointBuffer6 : register(u6);
RWStructuredBuffer<uint> PointBuffer7 : register(u7);
RWStructuredBuffer<uint> PointBuffer8 : register(u8);
RWStructuredBuffer<uint> PointBuffer9 : register(u9);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints CS=CS]
[numthreads(1, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
}
[End_Pass]
