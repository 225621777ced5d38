// Blank placeholder of the engine's line batch effect (LineBatch decorator): the decorator names no resources;
// its passes do nothing (the shaders are not part of the project).
[Begin_ResourceLayout]
cbuffer PerCamera : register(b0)
{
    float4x4 ViewProj : packoffset(c0);
};
[End_ResourceLayout]

[Begin_Pass:Default]
[Profile 11_0]
[Entrypoints VS=VS PS=PS]
struct VS_IN
{
    float4 Position : POSITION;
};
struct PS_IN
{
    float4 Position : SV_Position;
};
PS_IN VS(VS_IN input)
{
    PS_IN output = (PS_IN)0;
    output.Position = input.Position;
    return output;
}
float4 PS(PS_IN input) : SV_Target
{
    return float4(0, 0, 0, 0);
}
[End_Pass]
