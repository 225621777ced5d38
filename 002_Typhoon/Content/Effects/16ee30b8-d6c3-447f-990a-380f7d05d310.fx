// Blank placeholder of the CopyToTexture effect (Effects/Rendering/Compute/CopyToTexture.tt.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer ParamsBuffer : register(b0)
{
    uint2 ScreenSize : packoffset(c0.x);
    uint NumPixels : packoffset(c0.z);
    uint PixelSize : packoffset(c0.w);
    float Near : packoffset(c1.x);
    float Far : packoffset(c1.y);
};
StructuredBuffer<uint> RGBuffer : register(t0);
StructuredBuffer<uint> BSBuffer : register(t1);
StructuredBuffer<uint> DepthBuffer : register(t2);
RWTexture2D<float4> Output : register(u0);
RWTexture2D<float4> WritableDepthTexture : register(u1);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints CS=CS]
[numthreads(1, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
}
[End_Pass]
