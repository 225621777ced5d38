// Blank placeholder of the Select effect (Effects/Selection/GaussianSplatting/Select.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerObject : register(b0)
{
    float4x4 TransformMatrix : packoffset(c0);
    uint NumSplats : packoffset(c4.x);
    uint TextureWidth : packoffset(c4.y);
    uint CurrentSelectionID : packoffset(c4.z);
    uint CurrentDeletionId : packoffset(c4.w);
    uint IDToAsign : packoffset(c5.x);
};
cbuffer ParamsBuffer : register(b1)
{
    float3 Pos : packoffset(c0.x);
    float SquaredRadius : packoffset(c0.w);
    float2 MinPixel : packoffset(c1.x);
    float2 MaxPixel : packoffset(c1.z);
    uint2 WindowSize : packoffset(c2.x);
    float3 MinPoint : packoffset(c3.x);
    float3 MaxPoint : packoffset(c4.x);
};
StructuredBuffer<uint> SplatData : register(t0);
RWTexture2D<float4> SelectionTextureView : register(u0);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints CS=CS]
[numthreads(1, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
}
[End_Pass]
