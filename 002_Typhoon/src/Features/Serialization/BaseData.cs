/*
 * Serialized item record holding a transform, a path and a visibility flag.
 */
using Evergine.Mathematics;

namespace Typhoon.Features.Serialization;

public struct BaseData
{
    public Matrix4x4 Transform;
    public string Path;
    public bool Visible;
}
