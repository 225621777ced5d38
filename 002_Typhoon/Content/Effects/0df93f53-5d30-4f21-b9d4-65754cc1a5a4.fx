// Blank placeholder of the GSplat view data compute effect (Evergine.GaussianSplatting GSplatViewDataPreprocessor.cs): its resource layout is
// the one the preprocessor writes; its pass does nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer ViewDataParams : register(b0)
{
    float4x4 ModelView : packoffset(c0);
    float4x4 Projection : packoffset(c4);
    float4 Viewport : packoffset(c8);
    uint4 Flags : packoffset(c9);
    float4 SelectionColorAndCurrent : packoffset(c10);
    float4 PreviewSelectionColorAndAlpha : packoffset(c11);
    float4 Tuning : packoffset(c12);
};
StructuredBuffer<uint4> SplatData : register(t0);
StructuredBuffer<uint4> SplatSHData : register(t1);
Texture2D<uint> SelectionTexture : register(t2);
RWStructuredBuffer<float4> ViewData : register(u0);
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints CS=CS]
[numthreads(1, 1, 1)]
void CS(uint3 id : SV_DispatchThreadID)
{
}
[End_Pass]
