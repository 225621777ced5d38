// Blank placeholder of the ClearDepth effect (Effects/Rendering/Compute/ClearDepth.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer ParamsBuffer : register(b0)
{
    uint NumPixels : packoffset(c0.x);
};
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
