/*
 * Sequential 80-byte record packed at 4 bytes: four uints take bytes 0–15, and the Matrix4x4 fills
 * 16–79.
 */
using System.Runtime.InteropServices;
using Evergine.Mathematics;

namespace Typhoon.Features.ProgressiveRendering;

[StructLayout(LayoutKind.Sequential, Size = 80, Pack = 4)]
public struct CloudData
{
    public uint StartIndex;
    public uint EndIndex;
    public uint LabelOffset;
    public uint UseLabelColor;
    public Matrix4x4 WorldMatrix;
}
