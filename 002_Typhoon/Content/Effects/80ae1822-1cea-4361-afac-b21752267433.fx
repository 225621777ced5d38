// Blank placeholder of the MergeLabelsEffect effect (Effects/MergeLabelsEffect.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer ParamsBuffer : register(b0)
{
    uint NumPoints : packoffset(c0.x);
    uint Offset : packoffset(c0.y);
    uint FromLabel : packoffset(c0.z);
    uint ToLabel : packoffset(c0.w);
    uint FromGeneration : packoffset(c1.x);
    uint ToGeneration : packoffset(c1.y);
    uint LastFromGeneration : packoffset(c1.z);
    uint LastToGeneration : packoffset(c1.w);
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
