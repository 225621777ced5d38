/*
 * Groups one pixel's 3D position with a HeuVal value and a point id.
 */
using Evergine.Mathematics;

namespace Typhoon.Effects.Selection;

public struct PixelInfo
{
    public Vector3 Pos3D;
    public uint HeuVal;
    public uint PointId;
}
