// Blank placeholder of the OperationInSplats effect (Effects/Selection/GaussianSplatting/OperationInSplats.cs): its resource layout is the one the decorator
// writes; its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerObject : register(b0)
{
    uint NumSplats : packoffset(c0.x);
    uint TextureWidth : packoffset(c0.y);
    uint FirstSelectionGen : packoffset(c0.z);
    uint LastSelectionGen : packoffset(c0.w);
};
RWTexture2D<float4> SelectionTexture : register(u0);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints CS=CS]
[numthreads(1, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
}
[End_Pass]
